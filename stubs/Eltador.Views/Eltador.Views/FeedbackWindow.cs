// Stand-in for the maker's UI library: the feedback window. Sends the sender's message with the
// program's feedback data and the log collectors' files through the feedback client.
using Avalonia.Controls;
using Eltador.Feedback.Client;
using Eltador.Logging.Collection;
using Eltador.ViewModels;

namespace Eltador.Views;

public class FeedbackWindow : TextWindow
{
    private readonly IFeedbackDataProvider _dataProvider;
    private readonly IFeedbackClient _client;
    private readonly IEnumerable<ILogFileCollector> _logFileCollectors;
    private readonly TextBox _name;
    private readonly TextBox _email;
    private readonly TextBox _subject;
    private readonly TextBox _message;
    private readonly Button _send;

    public FeedbackWindow(IFeedbackDataProvider dataProvider, IFeedbackClient client, IEnumerable<ILogFileCollector> logFileCollectors)
        : base("Feedback")
    {
        _dataProvider = dataProvider;
        _client = client;
        _logFileCollectors = logFileCollectors;
        _name = AddBox("Name", dataProvider.DefaultFeedbackName);
        _email = AddBox("Email", dataProvider.DefaultFeedbackEmail);
        _subject = AddBox("Subject", "");
        _message = AddBox("Message", "");
        _message.AcceptsReturn = true;
        _message.MinHeight = 120;
        _send = new Button { Content = "Send" };
        _send.Click += async (_, _) => await SendAsync();
        Lines.Children.Add(_send);
    }

    private TextBox AddBox(string label, string text)
    {
        var box = new TextBox { Text = text, Watermark = label };
        Lines.Children.Add(box);
        return box;
    }

    private async Task SendAsync()
    {
        _send.IsEnabled = false;
        try
        {
            var data = await _dataProvider.GetFeedbackDataAsync(_name.Text ?? "", _email.Text ?? "", _subject.Text ?? "", _message.Text ?? "", 0);
            var logFiles = _logFileCollectors.SelectMany(c => c.GetAvailableLogFiles()).ToList();
            await _client.SendFeedbackAsync(data, logFiles);
            AddLine($"Feedback sent with {logFiles.Count} log files.");
            Close();
        }
        catch (Exception exception)
        {
            AddLine($"Sending failed: {exception.Message}");
            _send.IsEnabled = true;
        }
    }
}
