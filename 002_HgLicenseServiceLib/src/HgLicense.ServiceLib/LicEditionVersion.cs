/*
 * Serializable entity for one release version under an edition. It exposes four properties over
 * backing fields, with VersionId as the key and EditionId pointing to the owning edition.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace calrivan.entity.license
{
  /// <summary>
  /// 版本下的发行版本
  /// </summary>
  public class LicEditionVersion
  {
    private int _versionId;
    [Key]
    [DataMember]
    public int VersionId
    {
      get { return _versionId; }
      set { _versionId = value; }
    }
    private int _editionId;
    [DataMember]
    public int EditionId
    {
      get { return _editionId; }
      set { _editionId = value; }
    }
    private string _versionName;
    [DataMember]
    public string VersionName
    {
      get { return _versionName; }
      set { _versionName = value; }
    }
    private string _versionCode;
    [DataMember]
    public string VersionCode
    {
      get { return _versionCode; }
      set { _versionCode = value; }
    }
  }
}
