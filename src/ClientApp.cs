/// <summary>
/// Hosts the coroutines of MethodManager and drives the timers and the socket every frame.
/// </summary>
public class ClientApp : SingletonMono<ClientApp>
{
    private void Update()
    {
        TimerManager.Singleton.Update();
        SocketClient.Singleton.Update();
    }
}
