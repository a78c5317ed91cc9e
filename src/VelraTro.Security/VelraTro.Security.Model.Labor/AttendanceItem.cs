/*
 * Data shapes for real-name attendance: a record of one person passing a gate at a time, with a
 * captured file's name and bytes, plus two empty types that BaseRealNameService returns from
 * personnel queries.
 */
using System;

namespace VelraTro.Security.Model.Labor
{
    /// <summary>
    /// 考勤记录
    /// </summary>
    public class AttendanceItem
    {
        public long Id { get; set; }

        /// <summary>
        /// 闸机编号
        /// </summary>
        public string Sn { get; set; }

        /// <summary>
        /// 偶数进，奇数出
        /// </summary>
        public int Status { get; set; }

        public string IDNum { get; set; }

        public string Name { get; set; }

        public DateTime Time { get; set; }

        public string FileName { get; set; }

        public byte[] FileData { get; set; }

        public string OrgId { get; set; }
    }

    public class Personnel
    {
    }

    public class EmployeeChanges
    {
    }
}
