/*
 * Entity Framework context for the license database, built from EDMX model resources rather than
 * Code First. The static connection property assembles an EntityClient string from WebSite
 * settings, and the constructor passes it to DbContext. Three DbSet properties expose editions,
 * edition versions and licenses.
 */
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Infrastructure;
using calrivan.tools;

namespace calrivan.entity.license
{
  public class EntityLicenseContainer : DbContext
  {
    public static string CurrentDataConnection
    {
      get
      {
        return string.Format(
"metadata=res://*/EntityLicense.csdl|res://*/EntityLicense.ssdl|res://*/EntityLicense.msl"
    + ";provider=System.Data.SqlClient;provider connection string=\"data source={0};initial catalog={1};user id={2};password={3};multipleactiveresultsets=True;\"",
WebSite.DatabaseServer, WebSite.DatabaseName, WebSite.DatabaseUser,
WebSite.DatabasePwd);
      }
    }
    public EntityLicenseContainer()
      : base(CurrentDataConnection)
    {
    }

    protected override void OnModelCreating(DbModelBuilder modelBuilder)
    {
      // Makes EF refuse to infer a model by convention, so the model must come from the metadata
      // named in the connection string.
      throw new UnintentionalCodeFirstException();
    }

    /// <summary>
    /// DbContext fills these settable DbSet properties when it is constructed.
    /// </summary>
    private DbSet<LicEdition> _licEdition;
    public virtual DbSet<LicEdition> LicEdition { get => _licEdition; set => _licEdition = value; }
    private DbSet<LicEditionVersion> _licEditionVersion;
    public virtual DbSet<LicEditionVersion> LicEditionVersion { get => _licEditionVersion; set => _licEditionVersion = value; }
    private DbSet<LicLicense> _licLicense;
    public virtual DbSet<LicLicense> LicLicense { get => _licLicense; set => _licLicense = value; }
  }
}
