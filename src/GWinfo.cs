namespace BrateRex.Qx.OperTicket.HelperInfo {
    /// <summary>
    /// 隔离的设备对象
    /// </summary>
    public class GWinfo {
        /// <summary>
        ///隔离的设备ID
        /// </summary>
        public string HA_EQ_ID { get; set; }
        /// <summary>
        /// 隔离的设备描述
        /// </summary>
        public string HA_EQ_DES { get; set; }
        /// <summary>
        /// Leaves both strings null, so callers must set HA_EQ_ID and HA_EQ_DES after construction.
        /// </summary>
        public GWinfo() {
        }
    }
}
