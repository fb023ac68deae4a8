using System.Reflection;

namespace SwipeDemo.Utils
{
    /// <summary>
    /// The texts of the debug log: entering and leaving a method, and named values.
    /// </summary>
    static class LogUtils
    {
        public static string GetEnterLog(MethodBase method)
        {
            return "Enter " + method.DeclaringType?.Name + "." + method.Name;
        }

        public static string GetLeaveLog(MethodBase method)
        {
            return "Leave " + method.DeclaringType?.Name + "." + method.Name;
        }

        public static string GetParamLog(string name, object value)
        {
            return "  " + GetString(name, value);
        }

        public static string GetString(string name, object value)
        {
            return name + "=" + (value ?? "null");
        }
    }
}
