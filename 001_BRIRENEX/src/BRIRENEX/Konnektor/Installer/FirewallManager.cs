/*
 * Adds inbound Windows firewall rules for a port or for ICMPv4 echo requests, removes rules by
 * display name, and enables the brainpoolP256r1 TLS curve, each by running PowerShell through a
 * new PowerShellRunner. Every method first runs a check command and runs the changing command only
 * when the check succeeds and shows the change is needed. The result is true only when that second
 * command ran and succeeded, so false covers both "already in place" and "check failed". Caller
 * values enter the scripts only through QuotePs, as single-quoted literals.
 */
using System.Text.RegularExpressions;
using Tools.Shell;

namespace BRIRENEX.Konnektor.Installer;

internal static class FirewallManager
{
    public static async Task<bool> SetPortRule(string displayname, string protocol, string port)
    {
        PowerShellRunner runner = new PowerShellRunner();
        // Matches any enabled inbound allow rule by its port filter's protocol and local port,
        // whatever the rule's name, and prints EXISTS or MISSING.
        var checkCommand = $"$rule = Get-NetFirewallRule -Direction Inbound -Action Allow -Enabled True -ErrorAction SilentlyContinue | " +
                           $"Where-Object {{ $pf = $_ | Get-NetFirewallPortFilter -ErrorAction SilentlyContinue; $pf -and $pf.Protocol -eq {QuotePs(protocol)} -and ($pf.LocalPort -eq {QuotePs(port)}) }}; " +
                           $"if ($rule) {{ 'EXISTS' }} else {{ 'MISSING' }}";
        var result = await runner.ExecuteAsync(checkCommand);
        if (result.IsSuccess)
        {
            // Null output counts as missing, so the rule is added.
            if (!(result.StandardOutput?.Contains("EXISTS", StringComparison.OrdinalIgnoreCase) ?? false))
            {
                // The rule name is the display name with spaces turned into underscores, e.g.
                // "Konnektor Port" gives 'Konnektor_Port'; Out-Null discards the created rule
                // object.
                var addRuleCommand = $"New-NetFirewallRule -Name {QuotePs(displayname.Replace(" ", "_"))} " +
                                     $"-DisplayName {QuotePs(displayname)} " +
                                     $"-Direction Inbound -Protocol {QuotePs(protocol)} -LocalPort {QuotePs(port)} " +
                                     $"-Action Allow -Profile Any | Out-Null";
                result = await runner.ExecuteAsync(addRuleCommand);
                return result.IsSuccess;
            }
        }
        return false;
    }

    public static async Task<bool> SetIcmpRule(string displayname)
    {
        PowerShellRunner runner = new PowerShellRunner();
        // Echo request is ICMP type 8; a rule filtered on '8', '8:Any' or 'Any' counts as present.
        var checkCommand = "$rule = Get-NetFirewallRule -Direction Inbound -Action Allow -Enabled True -ErrorAction SilentlyContinue | " +
                           "Where-Object { $icmp = $_ | Get-NetFirewallIcmpFilter -ErrorAction SilentlyContinue; $icmp -and ($icmp.ICMPType -eq '8' -or $icmp.ICMPType -eq '8:Any' -or $icmp.ICMPType -eq 'Any') }; " +
                           "if ($rule) { 'EXISTS' } else { 'MISSING' }";
        var result = await runner.ExecuteAsync(checkCommand);
        if (result.IsSuccess)
        {
            if (!(result.StandardOutput?.Contains("EXISTS", StringComparison.OrdinalIgnoreCase) ?? false))
            {
                var addRuleCommand = $"New-NetFirewallRule -Name {QuotePs(displayname.Replace(" ", "_"))} " +
                                     $"-DisplayName {QuotePs(displayname)} " +
                                     "-Direction Inbound -Protocol ICMPv4 -IcmpType 8 -Action Allow -Profile Any | Out-Null";
                result = await runner.ExecuteAsync(addRuleCommand);
                return result.IsSuccess;
            }
        }
        return false;
    }

    public static async Task<bool> DeleteRule(string displayname, string protocol)
    {
        PowerShellRunner runner = new PowerShellRunner();
        var checkCommand = $"Get-NetFirewallRule -DisplayName {QuotePs(displayname)} | Get-NetFirewallPortFilter";
        var result = await runner.ExecuteAsync(checkCommand);
        // The protocol test is a case-sensitive substring search of the formatted filter output,
        // so "TCP" must appear exactly as written.
        if (result.IsSuccess && !string.IsNullOrEmpty(result.StandardOutput) && result.StandardOutput.Contains(protocol))
        {
            // Removes every rule with this display name, not only the one whose filter matched.
            var removeRuleCommand = $"Get-NetFirewallRule -DisplayName {QuotePs(displayname)} | Remove-NetFirewallRule";
            result = await runner.ExecuteAsync(removeRuleCommand);
            return result.IsSuccess;
        }
        return false;
    }
    public static async Task<bool> SetEccCurve()
    {
        PowerShellRunner runner = new PowerShellRunner();
        var check = $"Get-TlsEccCurve";
        // An empty or failed listing returns false without enabling anything.
        var result = await runner.ExecuteAsync(check);
        // Prüfen, ob die Kurve noch nicht aktiviert ist, und sie aktivieren
        if (result.IsSuccess && !string.IsNullOrEmpty(result.StandardOutput) && !result.StandardOutput.Contains("brainpoolP256r1"))
        {
            var EnableEccCurve = $"Enable-TlsEccCurve -Name \"brainpoolP256r1\"";
            result = await runner.ExecuteAsync(EnableEccCurve);
            return result.IsSuccess;
        }
        return false;
    }

    /// <summary>Wraps a value in a PowerShell single-quoted literal, doubling any single-quote characters.</summary>
    private static string QuotePs(string value) =>
        "'" + Regex.Replace(value ?? string.Empty, "['\u2018\u2019\u201A\u201B]", "$0$0") + "'";

}
