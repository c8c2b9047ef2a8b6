/*
 * Plain data classes with no logic that carry the payloads of the card-terminal interface. They
 * cover an update result with its version policy and firmware components, a PIN-verification event
 * and a dialog-prompt event (each wrapped in a one-property model), and a set of sound settings.
 * Nullable members stay null when a value is absent. Members initialised with default! are
 * declared non-null but still hold null until something assigns them.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TerminalManagementsystem.Models
{
    /// <summary>
    /// Pairs each whitelist with its numeric id; both lists are nullable, so an absent list stays
    /// null rather than becoming empty.
    /// </summary>
    public class OrgaCTAPIUpdateResultVersionPolicy
    {
        public int currentVersionWhitelistId { get; set; }
        public List<string>? currentVersionWhitelist { get; set; }
        public int updateVersionWhitelistId { get; set; }
        public List<string>? updateVersionWhitelist { get; set; }
        public bool? willInstall { get; set; }
    }

    public class OrgaCTAPIUpdateResultFirmwareComponents
    {
        public string? name { get; set; }
        public string? currentVersion { get; set; }
        public string? updateVersion { get; set; }
        public string? change { get; set; }
        public bool? willInstall { get; set; }
    }

    /// <summary>
    /// The nullable value members let null mean "not supplied", which is distinct from zero or
    /// false; validity is the only reference member declared non-null.
    /// </summary>
    public class OrgaCTAPIUpdateResult
    {
        public int? maxDataLength { get; set; }
        public bool? moreDataNeeded { get; set; }
        public string? title { get; set; }
        public int? estimatedRebootSeconds { get; set; }
        public string? sessionid { get; set; }
        public List<string>? supportedHardware { get; set; } 
        public OrgaCTAPIUpdateResultValidity validity { get; set; } = default!;
        public OrgaCTAPIUpdateResultVersionPolicy? versionPolicy { get; set; }
        public List<OrgaCTAPIUpdateResultFirmwareComponents>? firmwareComponents { get; set; }
    }

    public class OrgaCTAPIPinVerificationEvent
    {
        public string iccsn { get; set; } = default!;
        public string pinId { get; set; } = default!;
        public int minPinLength { get; set; }
        public int maxPinLength { get; set; }
        public string dialogMsg { get; set; } = default!;
        public string pinPrompt { get; set; } = default!;
        public string successMsg { get; set; } = default!;
        public string abortMsg { get; set; } = default!;
        public int idleTimeoutSeconds { get; set; }
        public int overallTimeoutSeconds { get; set; }
    }

    public class OrgaCTAPIPairingEvent
    {
        public string dialogId { get; set; } = default!;
        public string purpose { get; set; } = default!;
        public string severity { get; set; } = default!;
        public int priority { get; set; }
        public string title { get; set; } = default!;
        public string message { get; set; } = default!;
        public string confirmationButton { get; set; } = default!;
        public string rejectionButton { get; set; } = default!;
        public int submitTimeoutSeconds { get; set; }
    }

    /// <summary>
    /// Holds its event under pinVerificationEvent, whereas OrgaCTAPIPairingEventModel below holds
    /// its event under dialogPromptEvent.
    /// </summary>
    public class OrgaCTAPIPinVerificationEventModel
    {
        public OrgaCTAPIPinVerificationEvent pinVerificationEvent { get; set; } = default!;
    }

    public class OrgaCTAPIPairingEventModel
    {
        public OrgaCTAPIPairingEvent dialogPromptEvent { get; set; } = default!;
    }

    /// <summary>
    /// The Display names give the German labels shown for each setting; the two volume values are
    /// plain ints with no range attribute, so any integer is accepted here.
    /// </summary>
    public class OrgaCTAPISoundParameter
    {
        [Display(Name = "Tastenklick")]
        public bool sound_keyClickEnabled { get; set; }
        [Display(Name = "Akustische Signale")]
        public bool sound_acousticSignalingEnabled { get; set; }
        [Display(Name = "Start Jingle")]
        public bool sound_jingleEnabled { get; set; }
        [Display(Name = "Lautstärke")]
        public int sound_volume { get; set; }
        [Display(Name = "Lautstärke PIN Schutz")]
        public int sound_pinNoiseVolume { get; set; }
    }
}
