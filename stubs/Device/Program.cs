// Stand-in for the phone's part that a user sees: it installs the app, launches it, takes taps,
// pushes and the back button from standard input, one command a line, and prints the screen.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Firebase.Messaging;
using Xam.Plugin.WebView.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

var looper = new Looper();
SynchronizationContext.SetSynchronizationContext(looper);
Android.App.Application.Install(typeof(TelviRa.App).Assembly);
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Trim().Split(' ', 2);
    string argument = words.Length > 1 ? words[1] : "";
    try
    {
        Run(words[0], argument);
    }
    catch (Exception e)
    {
        Console.WriteLine($"error: {e.Message}");
    }
    looper.RunUntilIdle();
}

static void Run(string command, string argument)
{
    switch (command)
    {
        case "":
            break;
        case "start":
            Android.App.Application.Context.StartActivity(new Intent(Android.App.Application.Context, Android.App.Application.Launcher));
            break;
        case "screen":
            foreach (var view in Shown(Page()))
            {
                string shown = view switch
                {
                    Label label => $"label: {label.Text}",
                    Button button => $"button: {button.Text}",
                    ActivityIndicator => "spinner",
                    FormsWebView web => $"web page: {web.Source} {web.Title}",
                    _ => null
                };
                if (shown != null)
                {
                    Console.WriteLine(shown);
                }
            }
            break;
        case "click":
            ((IButtonController)Shown(Page()).OfType<Button>().First(b => b.Text.Contains(argument))).SendClicked();
            break;
        case "tap":
            WebView().Navigate(argument);
            break;
        case "js":
            string[] call = argument.Split(' ', 2);
            WebView().CallLocalCallback(call[0], call.Length > 1 ? call[1] : "");
            break;
        case "back":
            var activity = Activity.Running.Last();
            activity.OnBackPressed();
            if (activity.IsFinishing)
            {
                Console.WriteLine("app closed");
            }
            break;
        case "push":
            string[] topicAndMessage = argument.Split(' ', 2);
            string[] parts = (topicAndMessage.Length > 1 ? topicAndMessage[1] : "").Split('|');
            var data = new Dictionary<string, string>();
            string[] keys = { "title", "body", "url" };
            for (int i = 0; i < keys.Length && i < parts.Length; i++)
            {
                if (parts[i] != "")
                {
                    data[keys[i]] = parts[i];
                }
            }
            FirebaseMessaging.Instance.Send(topicAndMessage[0], data);
            break;
        case "notifications":
            var posted = NotificationManager.Instance.Posted;
            for (int i = 0; i < posted.Count; i++)
            {
                Console.WriteLine($"{i + 1}: {posted[i].Value.Text}");
            }
            break;
        case "open":
            var notification = NotificationManager.Instance.Posted[int.Parse(argument) - 1];
            if (notification.Value.AutoCancel)
            {
                NotificationManager.Instance.Cancel(notification.Key);
            }
            notification.Value.ContentIntent.Send();
            break;
        default:
            Console.WriteLine($"unknown command: {command}");
            break;
    }
}

static Page Page() => ((FormsAppCompatActivity)Activity.Running.Last()).FormsApplication.MainPage;

static FormsWebView WebView() => Shown(Page()).OfType<FormsWebView>().First();

// The views shown now: visible, with visible parents; a spinner only while it runs.
static IEnumerable<Element> Shown(Element element)
{
    if (element is VisualElement visual && !visual.IsVisible || element is ActivityIndicator spinner && !spinner.IsRunning)
    {
        yield break;
    }
    yield return element;
    foreach (var child in ((IElementController)element).LogicalChildren.SelectMany(Shown))
    {
        yield return child;
    }
}

// The phone's main thread: it runs what the app posts to it, and a command's effects are over
// when nothing is posted, no background operation is pending and no pool thread is busy.
sealed class Looper : SynchronizationContext
{
    readonly BlockingCollection<(SendOrPostCallback, object)> posted = new BlockingCollection<(SendOrPostCallback, object)>();
    int operations;

    public override void Post(SendOrPostCallback callback, object state) => posted.Add((callback, state));

    public override void OperationStarted() => Interlocked.Increment(ref operations);

    public override void OperationCompleted() => Interlocked.Decrement(ref operations);

    /// <summary>
    /// Android's main Looper loops for the app's whole life. This one returns once a 10 ms wait
    /// finds nothing posted, no operation pending and every pool thread free, so each command's
    /// effects end before the next input line is read.
    /// </summary>
    public void RunUntilIdle()
    {
        while (true)
        {
            if (posted.TryTake(out var work, 10))
            {
                work.Item1(work.Item2);
                continue;
            }
            ThreadPool.GetMaxThreads(out int max, out _);
            ThreadPool.GetAvailableThreads(out int available, out _);
            if (Volatile.Read(ref operations) == 0 && ThreadPool.PendingWorkItemCount == 0 && max == available)
            {
                return;
            }
        }
    }
}
