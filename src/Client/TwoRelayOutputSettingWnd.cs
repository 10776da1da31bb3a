/*
 * Relay settings window whose output selector offers only OUT1 and OUT2.
 */
namespace Client
{
    /// <summary>
    /// 两路继电器设备系统设置：同 RelayOutputSettingWnd，只有两个输出
    /// </summary>
    public class TwoRelayOutputSettingWnd : RelayOutputSettingWnd
    {
        public TwoRelayOutputSettingWnd(Device dev)
            : base(dev, 2)
        {
        }
    }
}
