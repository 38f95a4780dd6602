/*
 * Blocks inbound traffic from lists of addresses or ranges by running netsh advfirewall and
 * reading its text output. A fixed blacklist name and one name per country code identify the rules
 * it owns. Replacing a list deletes every rule of that name, then adds new rules in chunks.
 * GetBlockedCountries recovers the codes from the rule names that netsh lists, so these rule names
 * are the only state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace LannoTec
{
    // drives the Windows firewall through "netsh advfirewall"
    public class cFirewallMgr
    {
        private const string mBlacklistRule = "RDP Shield - Blacklist";
        private const string mCountryRule = "RDP Shield - Country ";
        // addresses per rule, so that one netsh command line stays below Windows' 32767 characters
        private const int mMaxAddresses = 500;

        // true when every profile's State is ON
        public bool IsEnabled
        {
            get
            {
                // Starts false, so output with no State line counts as disabled; the first profile
                // that is not ON ends the check at once.
                bool xOn = false;
                foreach (string xLine in Netsh("advfirewall show allprofiles state").Split('\n'))
                {
                    string[] xWords = xLine.Split(new char[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                    if (xWords.Length == 2 && xWords[0] == "State")
                    {
                        if (xWords[1] != "ON")
                            return false;
                        xOn = true;
                    }
                }
                return xOn;
            }
        }

        public void CreateIPBlacklistRules(List<string> pAddresses, int pLogMaxKB)
        {
            ReplaceRule(mBlacklistRule, pAddresses, pLogMaxKB);
        }

        // country codes of the inbound country block rules
        public List<string> GetBlockedCountries()
        {
            List<string> xCodes = new List<string>();
            foreach (string xLine in Netsh("advfirewall firewall show rule name=all dir=in").Split('\n'))
            {
                if (!xLine.StartsWith("Rule Name:"))
                    continue;
                // Rule Name: is ten characters long, so the rest of the line is the rule's name;
                // for example, RDP Shield - Country CN yields CN.
                string xName = xLine.Substring(10).Trim();
                // A long list becomes several rules with the same name, so each code is kept only
                // once.
                if (xName.StartsWith(mCountryRule) && !xCodes.Contains(xName.Substring(mCountryRule.Length)))
                    xCodes.Add(xName.Substring(mCountryRule.Length));
            }
            return xCodes;
        }

        public void CreateBlockCountryRules(string pCountryCode, List<string> pRanges, int pLogMaxKB)
        {
            ReplaceRule(mCountryRule + pCountryCode, pRanges, pLogMaxKB);
        }

        public void RemoveBlockedCountryRules(string pCountryCode)
        {
            Netsh("advfirewall firewall delete rule name=\"" + mCountryRule + pCountryCode + "\"");
        }

        // deletes the rule, adds it again for the addresses (none: no rule) and sets the log size
        private void ReplaceRule(string pName, List<string> pAddresses, int pLogMaxKB)
        {
            // netsh deletes every rule with this name, which clears all chunks of the previous
            // list.
            Netsh("advfirewall firewall delete rule name=\"" + pName + "\"");
            for (int xStart = 0; xStart < pAddresses.Count; xStart += mMaxAddresses)
            {
                // Chunks hold at most 500 addresses: 1200 addresses give rules of 500, 500 and
                // 200, and an empty list adds no rule.
                List<string> xPart = pAddresses.GetRange(xStart, Math.Min(mMaxAddresses, pAddresses.Count - xStart));
                Netsh("advfirewall firewall add rule name=\"" + pName + "\" dir=in action=block remoteip=" + string.Join(",", xPart));
            }
            if (pLogMaxKB > 0)
                Netsh("advfirewall set allprofiles logging maxfilesize " + pLogMaxKB);
        }

        // runs netsh and returns its output
        private static string Netsh(string pArguments)
        {
            ProcessStartInfo xInfo = new ProcessStartInfo("netsh", pArguments);
            xInfo.UseShellExecute = false;
            xInfo.RedirectStandardOutput = true;
            xInfo.CreateNoWindow = true;
            using (Process xProcess = Process.Start(xInfo))
            {
                // Output is read fully before waiting, so a long listing can't fill the pipe and
                // stall netsh.
                string xOutput = xProcess.StandardOutput.ReadToEnd();
                xProcess.WaitForExit();
                return xOutput;
            }
        }
    }
}
