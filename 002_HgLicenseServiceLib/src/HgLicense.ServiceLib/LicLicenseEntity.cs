using System;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace calrivan.entity.license
{
  /// <summary>
  /// 授权许可（申请License时提交的内容）
  /// </summary>
  public class LicLicense
  {
    /// <summary>
    /// LicenseId is the entity key. All the remaining properties describe the requested edition,
    /// the applicant and the applying machine.
    /// </summary>
    private int _licenseId;
    [Key]
    [DataMember]
    public int LicenseId
    {
      get { return _licenseId; }
      set { _licenseId = value; }
    }
    private int _editionId;
    [DataMember]
    public int EditionId
    {
      get { return _editionId; }
      set { _editionId = value; }
    }
    /// <summary>
    /// The edition is carried both as a numeric id and as a code, along with the version code.
    /// </summary>
    private string _editionCode;
    [DataMember]
    public string EditionCode
    {
      get { return _editionCode; }
      set { _editionCode = value; }
    }
    private string _versionCode;
    [DataMember]
    public string VersionCode
    {
      get { return _versionCode; }
      set { _versionCode = value; }
    }
    private string _userName;
    [DataMember]
    public string UserName
    {
      get { return _userName; }
      set { _userName = value; }
    }
    private string _copyRight;
    [DataMember]
    public string CopyRight
    {
      get { return _copyRight; }
      set { _copyRight = value; }
    }
    /// <summary>
    /// The IP and the CPU, disk and network card identifiers are each stored as a single string per
    /// license.
    /// </summary>
    private string _ip;
    [DataMember]
    public string Ip
    {
      get { return _ip; }
      set { _ip = value; }
    }
    private string _cpuId;
    [DataMember]
    public string CpuId
    {
      get { return _cpuId; }
      set { _cpuId = value; }
    }
    private string _hardDeskId;
    [DataMember]
    public string HardDeskId
    {
      get { return _hardDeskId; }
      set { _hardDeskId = value; }
    }
    private string _netCardId;
    [DataMember]
    public string NetCardId
    {
      get { return _netCardId; }
      set { _netCardId = value; }
    }
    /// <summary>
    /// BeginTime and CreateTime are non-nullable, so a time that is never set stays
    /// DateTime.MinValue.
    /// </summary>
    private DateTime _beginTime;
    [DataMember]
    public DateTime BeginTime
    {
      get { return _beginTime; }
      set { _beginTime = value; }
    }
    private DateTime _createTime;
    [DataMember]
    public DateTime CreateTime
    {
      get { return _createTime; }
      set { _createTime = value; }
    }
  }
}
