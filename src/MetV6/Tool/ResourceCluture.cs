/*
 * Sets the thread's formatting culture from a culture name, and looks up localized strings in the
 * International.Properties.Resource set of the running assembly using that same culture, so
 * SetLocalClutrue should run on a thread before GetString.
 */
using System.Globalization;
using System.Resources;
using System.Threading;

namespace MetV6.Tool
{
    /// <summary>
    /// get and set resource clutrue
    /// </summary>
    class ResourceCluture
    {
        /// <summary>
        /// A null or empty name falls back to zh-CN, while an unknown name makes the CultureInfo
        /// constructor throw, and that exception is not caught here. Only CurrentCulture is
        /// changed, not CurrentUICulture.
        /// </summary>
        public static void SetLocalClutrue(string strClutrue)
        {
            if (string.IsNullOrEmpty(strClutrue))
            {
                //如果开始没有设置，则使用默认语言
                strClutrue = "zh-CN";
            }
            CultureInfo objNewCulture = new CultureInfo(strClutrue);
            Thread.CurrentThread.CurrentCulture = objNewCulture;
        }
        public static string GetString(string id)  //本地化文字
        {
            string localstr = string.Empty;
            try
            {
                // A new ResourceManager is built on every call. An id that is absent yields null
                // from GetString; the fallback text appears only when the lookup throws.
                ResourceManager rm = new ResourceManager("International.Properties.Resource", System.Reflection.Assembly.GetExecutingAssembly());//指定Resource
                localstr = rm.GetString(id, Thread.CurrentThread.CurrentCulture);
            }
            catch
            {
                localstr = "No id:" + id + "please add";
            }
            return localstr;
        }
    }
}
