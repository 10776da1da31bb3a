namespace Client
{
    /// <summary>
    /// One log grid row. ID holds the 1-based position assigned when loading from file.
    /// </summary>
    public class LOGNumMember
    {
        /// <summary>
        /// 序号
        /// </summary>
        public string ID { set; get; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { set; get; }

        /// <summary>
        /// 电话号码
        /// </summary>
        public string Num { set; get; }
        
        /// <summary>
        /// 时间
        /// </summary>
        public string Time { set; get; }
    }
}
