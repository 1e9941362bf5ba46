/*
 * One dictation's data, serialized with Newtonsoft.Json; the selection state and the names derived
 * from other fields are left out of the JSON. Only priority, send state and selection raise change
 * notices when set. Clone gives a copy with no subscribers, and SetPropertiesFrom copies the
 * editable fields from such a copy back into the original.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using AlreBex.Services;

namespace AlreBex.Objects;

/// <summary>
/// A dictation of a site: its identification, workflow values, audio lengths (ms) and send state.
/// </summary>
public class Dictation : INotifyPropertyChanged
{
    public enum SendStates
    {
        Draft,
        ToSend,
        Sending,
        Sent,
        NotSent,
    }

    private SendStates sendState = SendStates.Draft;
    private bool isSelected;
    private Site.JobPriorities jobPriority = Site.JobPriorities.Normale;

    public Guid UId { get; set; } = Guid.NewGuid();
    public DateTime CreatedUTC { get; set; } = DateTime.Now;
    public DateTime? SentUTC { get; set; }
    public Site? Site { get; set; }
    public string IdentValue { get; set; } = string.Empty;
    public string JobTitle { get; set; } = string.Empty;
    public LoginUserInfo? Author { get; set; }
    public LoginUserInfo? Recipient { get; set; }
    public Site.DictationTypes DictationType { get; set; }
    public string? Topic { get; set; }
    public Worktype? WorkType { get; set; }
    /// <summary>
    /// Both lengths are in milliseconds.
    /// </summary>
    public int DictationDuration { get; set; }
    public int InstructionDuration { get; set; }

    public Site.JobPriorities JobPriority
    {
        get => jobPriority;
        set { jobPriority = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// Only JobPriority, SendState and IsSelected notify when set; the other properties change
    /// without notice.
    /// </summary>
    public SendStates SendState
    {
        get => sendState;
        set { sendState = value; OnPropertyChanged(); }
    }

    [JsonIgnore]
    public bool IsSelected
    {
        get => isSelected;
        set { isSelected = value; OnPropertyChanged(); }
    }

    [JsonIgnore]
    public bool IsSelectionMode => DictationsManager.IsSelectionMode;

    [JsonIgnore]
    public string AuthorUserLogon => Author?.LoginName ?? string.Empty;

    [JsonIgnore]
    public string RecipientUserLogon => Recipient?.LoginName ?? string.Empty;

    [JsonIgnore]
    public string SiteName => Site?.Name ?? string.Empty;

    public event PropertyChangedEventHandler? PropertyChanged;

    public Dictation Clone()
    {
        // The copy is shallow: Site, Author, Recipient and WorkType are shared with the original;
        // subscribers are cleared so bindings on the original do not hear the clone.
        var clone = (Dictation)MemberwiseClone();
        clone.PropertyChanged = null;
        return clone;
    }

    /// <summary>
    /// Takes the values the ending page edits.
    /// </summary>
    public void SetPropertiesFrom(Dictation other)
    {
        // SendState, the lengths, the id, the dates and the site are not copied. The JobPriority
        // setter notifies on its own, and the two logon names are raised by hand because they
        // derive from Author and Recipient.
        IdentValue = other.IdentValue;
        JobTitle = other.JobTitle;
        Author = other.Author;
        Recipient = other.Recipient;
        DictationType = other.DictationType;
        Topic = other.Topic;
        WorkType = other.WorkType;
        JobPriority = other.JobPriority;
        OnPropertyChanged(nameof(AuthorUserLogon));
        OnPropertyChanged(nameof(RecipientUserLogon));
    }

    /// <summary>
    /// Raises the notice without setting anything, so bindings read the priority again.
    /// </summary>
    public void NotifyJobPriorityChanged() => OnPropertyChanged(nameof(JobPriority));

    public void NotifySelectionModeChanged() => OnPropertyChanged(nameof(IsSelectionMode));

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
