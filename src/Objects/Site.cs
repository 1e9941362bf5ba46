using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace AlreBex.Objects;

/// <summary>
/// A dictation manager site (server)
/// </summary>
public class Site : INotifyPropertyChanged
{
    // Unique identifier
    public Guid Id { get; set; } = Guid.NewGuid();

    // Name of the site
    public required string Name { get; set; }

    // Server GUID
    public required string ServerGuid { get; set; } = Guid.NewGuid().ToString();

    // Dictation server connection mode (FTP, MSExchange or HTTP)
    public ConnectionModes ConnectionMode { get; set; } = ConnectionModes.MSExchange;

    // MS Exchange server URL
    public string MSEURL { get; set; } = string.Empty;

    // Active Directory domain name (may not be used if Auto Discover is available)
    public string MSEDomain { get; set; } = string.Empty;

    // User's email (used for Auto Discover)
    public string MSEEmail { get; set; } = string.Empty;

    // Windows username (depends on Active Directory settings, may be a long UPN such as user@domain.local or simply "user" depending on the domain settings)
    public string MSELogin { get; set; } = string.Empty;

    // Password
    public string MSEPassword { get; set; } = string.Empty;

    // If different from MSELogin (for users with public folder access and no Outlook profile)
    public string MSEVSLogin { get; set; } = string.Empty;

    // Default author login name, as referenced in catalogues
    public LoginUserInfo? DefaultAuthor { get; set; }

    // Default recipient login name, as referenced in catalogues
    public LoginUserInfo? DefaultRecipient { get; set; }
    
    // Default dictation type
    public DictationTypes DefaultDictationType { get; set; }

    // Default topic name, as referenced in catalogues
    public string DefaultTopic { get; set; } = string.Empty;

    // Default worktype key, as referenced in catalogues
    public Worktype DefaultWorkType { get; set; }

    // Default job priority
    public JobPriorities DefaultJobPriority { get; set; } = JobPriorities.Normale;

    // Lists of authors, recipients, topics, worktypes and job priorities
    public List<LoginUserInfo> AuthorsList { get; set; } = new();
    public List<LoginUserInfo> RecipientsList { get; set; } = new();
    public List<string> TopicsList { get; set; } = new();
    public List<Worktype> WorktypesList { get; set; } = new();
    /// <summary>
    /// Faible is defined in the enum but is not offered by default.
    /// </summary>
    public List<JobPriorities> JobPrioritesList { get; set; } = new List<JobPriorities> { JobPriorities.Normale, JobPriorities.Haute };

    // If the user can change the name of the site
    public bool CanEditName { get; set; } = true;

    // If the user can edit the properties of the site
    public bool CanEditProperties { get; set; }

    // If the user can see the properties of the site
    public bool ShowProperties { get; set; }

    private bool isActive;
    public bool IsActive
    {
        get => isActive;
        set
        {
            isActive = value;
            // The event is raised on every set, even when the value does not change.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsActive)));
        }
    }

    /// <summary>
    /// This is recomputed on every read and returns a new list, so edits to the result are not
    /// kept.
    /// </summary>
    public List<LoginUserInfo>? ServicesList => RecipientsList?.Where(x => x.DisplayName.StartsWith("Service ")).OrderBy(x => x.LoginName).ToList();

	public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Import catalogue properties into the site
    /// </summary>
    /// <param name="catalogue"></param>
    public void ImportCatalogueProperties(Catalogue catalogue)
    {
        // A null catalogue leaves the site entirely unchanged.
        if (catalogue == null)
        {
            return;
        }

        if (catalogue.Configuration != null)
        {
            // An unknown or missing delivery type falls back to MSExchange, the same as the
            // property default.
            ConnectionMode = catalogue.Configuration.TypeOfDelivery switch
            {
                "FTP" => ConnectionModes.FTP,
                "EXC" => ConnectionModes.MSExchange,
                "HTTP" => ConnectionModes.HTTP,
                _ => ConnectionModes.MSExchange,
            };

            // Empty catalogue values never overwrite existing identifiers or names.
            if (!string.IsNullOrEmpty(catalogue.Configuration.SystemGuid))
            {
                ServerGuid = catalogue.Configuration.SystemGuid;
            }
            if (!string.IsNullOrEmpty(catalogue.Configuration.ServerName))
            {
                Name = catalogue.Configuration.ServerName;
            }
            if (!string.IsNullOrEmpty(catalogue.Configuration.CanEditServerName))
            {
                // Only the exact lowercase "true" grants the right, so "True" or "1" turns it off.
                // A null or empty value leaves the current setting untouched.
                CanEditName = catalogue.Configuration.CanEditServerName == "true";
            }
            if (!string.IsNullOrEmpty(catalogue.Configuration.CanEditServerProperties))
            {
                CanEditProperties = catalogue.Configuration.CanEditServerProperties == "true";
            }
            if (!string.IsNullOrEmpty(catalogue.Configuration.ShowServerProperties))
            {
                ShowProperties = catalogue.Configuration.ShowServerProperties == "true";
            }
        }

        if (catalogue.LoginUserInfos != null)
        {
            // The author and recipient lists are replaced wholesale, not merged. Users whose role
            // is neither "Dictant" nor "Secretaire" appear in neither list.
            AuthorsList = catalogue.LoginUserInfos.Where(x => x.Role == "Dictant").ToList();
            // The default author is always reset to the first "Dictant" in catalogue order; the
            // earlier choice is kept only when the catalogue has no author.
            DefaultAuthor = catalogue.LoginUserInfos.FirstOrDefault(x => x.Role == "Dictant") ?? DefaultAuthor;
            RecipientsList = catalogue.LoginUserInfos.Where(x => x.Role == "Secretaire").ToList();

            // Keep the previous recipient if its login name is still in the catalogue, matched
            // across every role. Otherwise take the first "Service " secretary by ordering string.
            // If neither exists, the old value stays.
            DefaultRecipient = catalogue.LoginUserInfos.FirstOrDefault(x => x.LoginName == DefaultRecipient?.LoginName) ??
				catalogue.LoginUserInfos.OrderBy(x => x.ToOrderingString()).FirstOrDefault(x => x.Role == "Secretaire" && x.DisplayName.StartsWith("Service ")) ??
				DefaultRecipient;
        }

        if (catalogue.Worktypes != null)
        {
            // Topics are the worktype names with duplicates removed, in first-seen order. For
            // example, names A, B, A give the topics A, B.
            TopicsList = catalogue.Worktypes.Select(x => x.Nom).Distinct().ToList();
            WorktypesList = catalogue.Worktypes.ToList();
            // The previous worktype survives only if a worktype with the same Nom is still listed,
            // otherwise the first one is taken. It becomes null when the catalogue lists no
            // worktypes.
            DefaultWorkType = WorktypesList.FirstOrDefault(x => x.Nom == DefaultWorkType?.Nom) ?? WorktypesList.FirstOrDefault();
            // The topic follows the same rule as the worktype, matched against Nom, so an empty
            // worktype list leaves it null.
            DefaultTopic = WorktypesList.FirstOrDefault(x => x.Nom == DefaultTopic)?.Nom ?? WorktypesList.FirstOrDefault()?.Nom;
        }
    }

    /// <summary>
    /// Clone the site (deep copy)
    /// </summary>
    /// <returns>A clone</returns>
    public Site Clone()
    {
        // The lists are new instances, but their LoginUserInfo and Worktype elements and the
        // default objects are the same references as in this site.
        return new()
        {
            Id = Id,
            Name = Name,
            ServerGuid = ServerGuid,
            ConnectionMode = ConnectionMode,
            MSEURL = MSEURL,
            MSEDomain = MSEDomain,
            MSEEmail = MSEEmail,
            MSELogin = MSELogin,
            MSEPassword = MSEPassword,
            MSEVSLogin = MSEVSLogin,
            DefaultAuthor = DefaultAuthor,
            DefaultRecipient = DefaultRecipient,
            DefaultDictationType = DefaultDictationType,
            DefaultTopic = DefaultTopic,
            DefaultWorkType = DefaultWorkType,
            DefaultJobPriority = DefaultJobPriority,
            AuthorsList = AuthorsList != null ? new List<LoginUserInfo>(AuthorsList) : null,
            RecipientsList = RecipientsList != null ? new List<LoginUserInfo>(RecipientsList) : null,
            TopicsList = TopicsList != null ? new List<string>(TopicsList) : null,
            WorktypesList = WorktypesList != null ? new List<Worktype>(WorktypesList) : null,
            JobPrioritesList = JobPrioritesList != null ? new List<JobPriorities>(JobPrioritesList) : null,
            CanEditName = CanEditName,
            CanEditProperties = CanEditProperties,
            ShowProperties = ShowProperties,
            IsActive = IsActive
        };
    }

    public enum ConnectionModes
    {
        FTP,
        MSExchange,
        HTTP
    }

    public enum DictationTypes
    {
        /// <summary>
        /// Reconnaissance de fichier audio importé
        /// </summary>
        BatchModeRecognition,
        /// <summary>
        /// Mode de dictée normal (dans le dossier Master)
        /// </summary>
        DigitalDictation
    }

    public enum JobPriorities
    {
        Faible,
        Normale,
        Haute
    }
}
