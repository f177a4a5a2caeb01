/*
 * Holds one license edition as a plain data record: seven properties, each a public get/set
 * wrapper over a private backing field with no checks, marked [DataMember]; EntityLicenseContainer
 * exposes these records through its LicEdition set.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using System.Data.Entity;
using System.Runtime.Serialization;

namespace calrivan.entity.license
{
  public class LicEdition
  {
    private int _editionId;
    [DataMember]
    public int EditionId
    {
      get { return _editionId; }
      set { _editionId = value; }
    }
    private string _editionName;
    [DataMember]
    public string EditionName
    {
      get { return _editionName; }
      set { _editionName = value; }
    }
    private string _editionCode;
    [DataMember]
    public string EditionCode
    {
      get { return _editionCode; }
      set { _editionCode = value; }
    }
    /// <summary>
    /// Typed by EnumEditionCode, whose first member is 0, so a new instance starts with that status
    /// until one is assigned.
    /// </summary>
    private EnumEditionCode _statusCode;
    [DataMember]
    public EnumEditionCode StatusCode
    {
      get { return _statusCode; }
      set { _statusCode = value; }
    }
    private string _remarks;
    [DataMember]
    public string Remarks
    {
      get { return _remarks; }
      set { _remarks = value; }
    }
    /// <summary>
    /// A non-nullable DateTime, so an unset value is DateTime.MinValue rather than null.
    /// </summary>
    private DateTime _createTime;
    [DataMember]
    public DateTime CreateTime
    {
      get { return _createTime; }
      set { _createTime = value; }
    }
    private string _creator;
    [DataMember]
    public string Creator
    {
      get { return _creator; }
      set { _creator = value; }
    }
  }
}
