/*
 * Extends the edition-version entity with its edition's name and code, so a single flat object
 * carries both the version and its edition for serialization.
 */
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;

namespace calrivan.entity.license
{
  public class VersionViewEntity : LicEditionVersion
  {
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
  }
}
