using System;
using calrivan.model.hr;
using Xunit;
using Xunit.Abstractions;

namespace calrivan.tests
{
    public class CmsTests
    {
        private readonly ITestOutputHelper output;
        public CmsTests(ITestOutputHelper output) { this.output = output; TestSite.NewRequest(); }

        [Fact]
        public void Explore()
        {
            try { var r = ProTrainBiz.GetProTrainLessonByProTrainId(1, false); output.WriteLine(r == null ? "null" : r.TrainName); }
            catch (Exception e) { output.WriteLine(e.ToString()); throw; }
        }
    }
}
