using System;
using System.Linq;
using calrivan.entity.hr;
using calrivan.entity.framework;
using Xunit;
using Xunit.Abstractions;
namespace calrivan.tests
{
    public class Scratch
    {
        private readonly ITestOutputHelper output;
        public Scratch(ITestOutputHelper o) { output = o; TestSite.NewRequest(); TestSite.Login("admin"); }
        [Fact]
        public void Repro()
        {
            using (var db = new EntityHrContainer())
            {
                try { var l = db.Database.SqlQuery<HgCatalog>("select CatalogId,CatalogIdPath from HgCatalog where CatalogId in(14,15) ").ToList(); output.WriteLine("a " + l.Count); }
                catch (Exception ex) { output.WriteLine("A " + ex.Message); }
                try { var l = db.Database.SqlQuery<HgCatalog>("select * from HgCatalog where CatalogId in(14,15) ").ToList(); output.WriteLine("b " + l.Count); }
                catch (Exception ex) { output.WriteLine("B " + ex.Message); }
            }
        }
    }
}
