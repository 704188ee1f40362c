/*
 * Fault codes: Warning is 100, and the rest count up from General at 1000.
 */
namespace SC.Common.SCHelper
{
    public enum FaultType
    {
        /// <summary>
        /// 提示信息，界面上无颜色
        /// </summary>
        Warning = 100,
        General = 1000,
        /// <summary>
        /// Each code adds its offset to General, so this one is 1001.
        /// </summary>
        SessionTimeout = General + 1,
        LicenseExpired = General + 2,
        ClientsExceed = General + 3,
        ClientNoExist = General + 4,
        SQLServerNoExist = General + 5,
        /// <summary>
        /// 修改计算机正在运行
        /// </summary>
        ComputerActionIsRunning = General + 6,
        ConsoleReInstall = General + 7,
        /// <summary>
        /// General + 8 gives 1008, the highest code.
        /// </summary>
        DomainAdminIsMissing = General + 8,
    }
}
