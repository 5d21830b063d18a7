/*
 * Ends an activity wait when disposed; if the scope owns its activity, it also removes that
 * activity from the notification list, so one using block covers one step.
 */
namespace Torridor.Ui.Host;

public readonly struct ActivityWaitScope : IDisposable
{
    private readonly Activity _activity;
    private readonly ActivityWait _wait;
    private readonly bool _ownsActivity;

    public ActivityWaitScope(Activity activity, ActivityWait wait, bool ownsActivity)
    {
        _activity = activity;
        _wait = wait;
        _ownsActivity = ownsActivity;
    }

    public void Dispose()
    {
        _activity.End(_wait);
        if (_ownsActivity)
            ClientData.Notifications.Activities.Remove(_activity);
    }
}
