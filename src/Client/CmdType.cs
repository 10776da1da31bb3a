using System.Windows.Threading;
using System.Net.Sockets;
using System.Windows.Controls;
using System.Windows;

namespace Client
{
    /// <summary>
    /// Kind of command awaiting a reply. Only None and IsSetSuccess have explicit values; the rest
    /// follow in declaration order, so inserting a member shifts all later values.
    /// </summary>
    public enum CmdType
    {
        /// <summary>
        /// Set when the LOG window closes.
        /// </summary>
        None=0,
        IsSetSuccess=1,//判断是否执行成功
        WHLQuery,//查询白名单
        WHLAdd,//增加白名单
        WHLSet,//执行白名单命令（包括白名单的删除、清空等操作）
        SHLQuery,//查询黑名单
        SHLAdd,//增加黑名单
        PHLQuery,//查询手机号
        PHLAdd,//增加手机号
        QHLQuery,//查询主机号
        QHLAdd,//增加主机号
        AlarmQuery,//查询监听报警方式
        /// <summary>
        /// Set by LOGSettingWnd.QueryLOGNum just before sending.
        /// </summary>
        LOGQuery,//查询日志
        LOGAdd,//增加日志
        GetUnitName,//获取UnitName
        GetUnitTime,//同步系统时间
        GetReception,//获取Reception次数
        GetACM,
        GetReport,
        GetReply,
        GetAlarmText,//获取报警文字
        GetBattery,
        GetSysStatus,//获取监控器状态
        GetMode,
        GetGot,//读取门磁延时设置
        GetText1,
        GetText2,
        SetOpen1Text,
        SetClose1Text,
        SetOpen2Text,
        SetClose2Text,
        GetOutOnOff,//获取开关机信息
        GetOutOnOffText,//获取开关机文字
        GetOutOnOffReplyText,//获取开关机Reply
        GetOutOnOffRlyText,//获取开关机继电器相关
        SetOutOnText,//设置开机文字
        SetOutOffText,
        SetOutOnReplyText,//设置开机Reply
        SetOutOffReplyText,
        SetOutRlyText,
        SetOutRlyReplyText,
        SetPsd,//设置密码
        TestPsd,//测试密码是否正确
        RelayGotUnitSet,//打包
    }
}
