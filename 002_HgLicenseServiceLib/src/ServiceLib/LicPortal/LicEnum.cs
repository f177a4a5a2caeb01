/*
 * Defines status and type enumerations for editions, versions and licenses, with implicit values
 * starting at 0.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace calrivan.entity.license
{
  public enum EnumEditionCode
  {
    /// <summary>
    /// Value 0, the default for any unassigned field of this type.
    /// </summary>
    正常,
    禁用
  }
  public enum EnumVersionCode
  {
    正常,
    禁用
  }
  public enum EnumLicenseType
  {
    正式,
    试用,
    免费
  }
  public enum EnumLicenseStatus
  {
    正常,
    禁用
  }
}
