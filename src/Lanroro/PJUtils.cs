namespace Lanroro
{
	/// <summary>
	/// Native dialogs on the Java side. An alert's answer comes back as "0" (OK) or "1" (cancel) to
	/// objectName's method, through UnitySendMessageDispatcher.Dispatch.
	/// </summary>
	public class PJUtils
	{
		public static void ShowMessage(string title, string message, string cancel)
		{
			AndroidHelper.utils.CallStatic("ShowMessage", AndroidHelper.activity, title, message, cancel);
		}

		public static void ShowAlert(string title, string message, string ok, string cancel, string objectName, string method)
		{
			AndroidHelper.utils.CallStatic("ShowAlert", AndroidHelper.activity, title, message, ok, cancel, objectName, method);
		}

		public static void ShowProgressHUD()
		{
			AndroidHelper.utils.CallStatic("ShowProgressHUD", AndroidHelper.activity);
		}

		public static void HideProgressHUD()
		{
			AndroidHelper.utils.CallStatic("HideProgressHUD", AndroidHelper.activity);
		}
	}
}
