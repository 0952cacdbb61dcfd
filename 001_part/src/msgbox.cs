/*
 * Builds JavaScript statements as strings for pages to emit, either through ClientScript or inside
 * script tags written to the response. Each helper pairs a dialog or alert with an optional
 * redirect or dialog close.
 */
namespace 进销存高级版
{
	public class msgbox
	{
		public static string show(string str)
		{
			// str is placed as-is inside double quotes, while the other helpers use single quotes.
			string s="window.top.Dialog.alert(\""+str+"\");"; 
			return s;
		}
		public static string showAndhref(string str,string href)
		{
			string s="Dialog diag = new Dialog();";
			s=s+"diag.OKEvent=function(){window.location.href='"+href+"';};";
			s=s+"diag.alert('"+str+"');";
			return s;
		}
		public static string loginAlert(string str,string href)
		{
			string s="alert('"+str+"');"; 
			s=s+"window.top.location.href='"+href+"';";
			return s;
		}
        //返回无权限确认后跳转
        public static string nopower(string str, string href)
		{ 
			string s="window.top.Dialog.alert(\""+str+"\");";
			s=s+"location.href='"+href+"';"; 
			return s;
		}
		public static string nopower2(string str)
		{ 
			string s="alert('"+str+"');";
			s+="window.top.Dialog.close();";
			return s;
		}
        //关闭动画窗口
        public static string close() 
        {
            return "window.top.Dialog.close();";
        }
	}
}
