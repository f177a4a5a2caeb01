/*
 * Holds a department's pass figures for one activity and paper: the PassNums and NoPassNums counts
 * and a decimal Percentinfo. These sit beside DeptId, the department name and DeptIdPath.
 */
namespace calrivan.entity.hr.ViewEntity
{
    /// <summary>
    /// 部门考试通过率统计
    /// </summary>
    public class ReportOrginPass
    {
        public long TrainId { get; set; }

        public string TrainName { get; set; }

        public string PaperName { get; set; }

        public int DeptId { get; set; }

        public string DeptName { get; set; }

        public string DeptIdPath { get; set; }

        public int NoPassNums { get; set; }

        public int PassNums { get; set; }

        public decimal Percentinfo { get; set; }
    }
}
