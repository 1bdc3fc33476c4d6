/*
 * Two small helpers: one makes a C1FlexGrid read-only, the other reads a value from under
 * HKEY_LOCAL_MACHINE as a string.
 */
using C1.Win.C1FlexGrid;
using Microsoft.Win32;

namespace ImportAlvorio
{
    /// <summary>
    /// 工具函数
    /// </summary>
    public static class ToolHelper
    {
        /// <summary>
        /// 设置表格的默认样式（只读的状态列表）
        /// </summary>
        /// <param name="grid"></param>
        public static void SetGridDefault(C1FlexGrid grid)
        {
            grid.AllowEditing = false;
        }

        /// <summary>
        /// 读取HKEY_LOCAL_MACHINE下的注册表值，没有时返回空串
        /// </summary>
        /// <param name="keyPath">注册表路径</param>
        /// <param name="valueName">值名称</param>
        /// <returns></returns>
        public static string getValueRegEdit(string keyPath, string valueName)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
            {
                // A missing key and a missing value both give "" rather than null, so callers
                // cannot tell an absent value from an empty one; non-string values come back
                // through ToString.
                object value = key == null ? null : key.GetValue(valueName);
                return value == null ? "" : value.ToString();
            }
        }
    }
}
