/*
 * Each test starts logged in as demo through the base class and drives the app by screen commands.
 * The confirmation test turns a setting on, restarts the app and logs in again, then places an
 * order to reach the confirmation step. The two feedback tests fill in the Help form: one reads
 * the server's answer and the other reads the form's refusal.
 */
using POST.Host;
using POST.Models;
using POST.Stores;

namespace POST.Tests;

/// <summary>The Configuration and Help/Contact Us pages, opened from the sidebar, against the server.</summary>
public sealed class ConfigurationTests : AppTests
{
    public ConfigurationTests() => LogIn();

    [Fact]
    public void ConfirmationSettingMakesTheOrderDialogShowItsConfirmationStepAndSurvivesARestart()
    {
        // Starting from "0" makes the switch read off here, so the single tap below always turns
        // it on, whatever an earlier test left.
        AppSettings.ShowAddedConfirmationDialog = "0";
        Assert.Contains("(switchOrderConfirmation: off)", Do("menu", "tap Configuration"));
        Do("tap switchOrderConfirmation");
        // The switch must still read on after TestSettings.Restart, a new App and a fresh login,
        // not only in the running app.
        TestSettings.Restart();
        StartApp();
        LogIn();
        Assert.Contains("(switchOrderConfirmation: on)", Do("menu", "tap Configuration"));

        Until(() => Store.StockById.GetState().Keys.Any(id => id.Code == "BBCA"));
        OpenOrderDialog(OrderAction.Buy, "BBCA");
        Do("tap lblVolume", "type entryVolume 1", "tap OK", "tap CONFIRM");
        Screen.WaitFor("Confirm Order");
    }

    [Fact]
    public void FeedbackReachesTheServerAndItsAnswerIsShown()
    {
        Do("menu", "tap Help/Contact Us", "type Your feedback The chart is slow", "tap SEND");
        Screen.WaitFor("Feedback 1 received: The chart is slow");
    }

    [Fact]
    public void EmptyFeedbackIsRefusedOnTheForm()
    {
        // The text typed is blank, so the form's own message is expected.
        Assert.Contains("Please write your feedback.", Do("menu", "tap Help/Contact Us", "type Your feedback  ", "tap SEND"));
    }
}
