/// <summary>
/// Sends a string message to the named GameObject, if one is found.
/// </summary>
public class UnitySendMessageDispatcher
{
	public static void Dispatch (string name, string method, string message)
	{
		UnityEngine.GameObject gameobject = UnityEngine.GameObject.Find(name);
		if (gameobject)
			gameobject.SendMessage(method, message);
	}	
}
