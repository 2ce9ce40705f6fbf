namespace fenlaNex.Connect.App.Update
{
    public enum UpdateMode
    {
        DisableAutomaticUpdateChecking = 0,
        CheckForOnlyNotification = 1,
        RunInBackground = 2,
        ExecuteAutomaticUpdates = 3,
        Files = 4
    }
}
