using Android.Preferences;
using AndroidHost;
using RaltaTor.Helpers;

namespace RaltaTor.Tests;

[Collection("app")]
public class PushTests
{
    static Phone NewPhone() => new Phone(typeof(Resource).Assembly, Directory.CreateTempSubdirectory("raltator-push").FullName);

    [Fact]
    public void StartingPushRegistersTheDeviceTokenWithSnsAndKeepsTheEndpointArn()
    {
        var phone = NewPhone();

        // MainActivity starts push at its start: Firebase hands MyFirebaseMessagingService a token (OnNewToken).
        phone.Start();
        phone.Click("myButton1");

        string arn = PreferenceManager.GetDefaultSharedPreferences(phone.Application).GetString("push_notification_token", null);
        Assert.Matches("^arn:aws:sns:sa-east-1:000000000000:endpoint/GCM/RaltaTor/[0-9a-f-]{36}$", arn);
    }

    [Fact]
    public void PushMessageShowsANotificationWithTheTextOfMessageThenDefaultThenBody()
    {
        var phone = NewPhone();

        phone.Push(new Dictionary<string, string> { ["body"] = "c", ["default"] = "b", ["message"] = "a" });
        phone.Push(new Dictionary<string, string> { ["body"] = "c", ["default"] = "b" });
        phone.Push(new Dictionary<string, string> { ["body"] = "c", ["title"] = "x" });
        phone.Push(new Dictionary<string, string> { ["title"] = "x" });

        var lines = phone.Screen().Split('\n').Where(l => l.StartsWith("notification ")).ToList();
        Assert.Equal(new[] { "notification 0: RaltaTor — a", "notification 1: RaltaTor — b", "notification 2: RaltaTor — c", "notification 3: RaltaTor" }, lines);
    }
}
