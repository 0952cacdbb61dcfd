/*
 * Builds bare JavaScript statements as strings: href puts url between single quotes exactly as
 * given, and frames_refresh calls frames_refresh on the top window.
 */
namespace 进销存高级版
{
    /// <summary>
    /// 返回脚本语句(不带script标签),用于ajax脚本回复和RegisterClientScriptBlock
    /// </summary>
    public static class js
    {
        //当前框架转向url
        public static string href(string url)
        {
            return "window.location.href='" + url + "';";
        }

        //刷新主框架里的列表
        public static string frames_refresh()
        {
            return "window.top.frames_refresh();";
        }
    }
}
