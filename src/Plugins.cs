/*
 * Decides which add-on plugins the current license allows. PluginController builds a fixed list of
 * plugins, each with a full name, a short name and a feature id. Plugins checks each feature id
 * with LicenseManager.CheckLicense under one shared product id. GetLicensedPlugins returns every
 * licensed plugin keyed by short name. ValidatePluginLicensed turns one user-supplied name into
 * that plugin's full name. Both methods report problems through the ref errorString and set it to
 * an empty string on success.
 */
using Talvavan.CommonUtils;
using Talvavan.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talvavan.PCATCli
{
    public class Plugins
    {
        /// <summary>
        /// Sent unchanged with each plugin's FeatureId on every license check.
        /// </summary>
        private const string LicenseProductId = "<LIME_PRODUCT_ID>";

        /// <summary>
        /// Each Plugins instance owns its own controller, so the plugin list is rebuilt whenever a
        /// Plugins object is created.
        /// </summary>
        PluginController pluginController = null;

        public Plugins()
        {
            pluginController = new PluginController();
        }
        // Returns valid plugins for current license available
        public Dictionary<string, string> GetLicensedPlugins(ref string errorString)
        {
            // If the list is null, the null-conditional comparison is false, so a null list and an
            // empty list both take the else branch.
            if (pluginController.Plugins?.Count() > 0)
            {
                // Add All plugins to dictionary
                Dictionary<string, string> requirePlugins = new Dictionary<string, string>();
                foreach (Plugin plugin in pluginController.Plugins)
                {
                    // Plugins with no full name or no feature id are skipped silently, with no
                    // license check and no log entry.
                    if (string.IsNullOrEmpty(plugin.FullName) == false &&
                        string.IsNullOrEmpty(plugin.FeatureId) == false)
                    {
                        LimeClient.Net.LimeReturnCode limeRetval = Talvavan.CommonUtils.LicenseManager.CheckLicense(LicenseProductId, plugin.FeatureId);
                        if (limeRetval == LimeClient.Net.LimeReturnCode.LIME_RC_SUCCESS)
                        {
                            //Append valid plugin to Dictionary object
                            requirePlugins.Add(plugin.ShortName, plugin.FullName);
                            Logger.LogDebug("PCAT AddOn Component - " + plugin.FullName + ", License Response code - " + limeRetval.ToString());
                        }
                        else
                        {
                            Logger.LogError("PCAT AddOn Component - " + plugin.FullName + ", License Response code - " + limeRetval.ToString());
                        }
                    }
                }                  
                // Validate Plugin Count
                if (requirePlugins.Count == 0)
                {
                    // Both paths return the same dictionary, so callers must test errorString or
                    // the count to tell failure from success.
                    errorString = "Failed to validate license of the Plugins.";
                    return requirePlugins;
                }
                // An empty errorString is the only success signal this method gives.
                errorString = "";
                return requirePlugins;
            }
            else
            {
                errorString = "No plugins found. Either you do not have license or PCAT installtion not installed properly.";
                return new Dictionary<string, string>();
            }
        }

        // Checks if plugin a valid plugin for current license
        public bool ValidatePluginLicensed(ref string errorString, ref string pluginName)
        {
            // Lookup stops at the first plugin whose full name or short name matches. A failed
            // license check on that plugin returns false at once, and no later plugin is tried.
            if (pluginController.Plugins?.Count() > 0)
            {
                foreach (Plugin plugin in pluginController.Plugins)
                {
                    // Both comparisons ignore case, and null names count as empty strings. For
                    // example, "cc" matches the short name "CC", and "crash collection" matches
                    // the full name.
                    if ((string.Compare((string.IsNullOrEmpty(plugin.FullName) ? string.Empty : plugin.FullName), pluginName, StringComparison.OrdinalIgnoreCase) == 0) ||
                        (string.Compare((string.IsNullOrEmpty(plugin.ShortName) ? string.Empty : plugin.ShortName), pluginName, StringComparison.OrdinalIgnoreCase) == 0))
                    { 
                        LimeClient.Net.LimeReturnCode limeRetval = Talvavan.CommonUtils.LicenseManager.CheckLicense(LicenseProductId, plugin.FeatureId);
                        if (limeRetval == LimeClient.Net.LimeReturnCode.LIME_RC_SUCCESS)
                        {
                            // The ref parameter is overwritten with the canonical full name, so
                            // "sd" becomes "Software Download".
                            pluginName = plugin.FullName;
                            errorString = "";
                            return true;
                        }
                        else
                        {
                            // The message uses the caller's original text, because pluginName is
                            // only replaced on success.
                            errorString = "The plugin - " + pluginName + " has been failed to validate license.";
                            return false;
                        }                        
                    }
                }
                errorString = "The plugin - " + pluginName + " not found on the machine.";
                return false;
            }
            else
            {
                errorString = "The Plugins not found on the machine.";
                return false;
            }
        }
    }

    /// <summary>
    /// Holds its values without change after construction, since all three fields are readonly and
    /// have only getters.
    /// </summary>
    public class Plugin
    {
        private readonly string _fullName;
        private readonly string _shortName;
        private readonly string _featureId;

        public string FullName
        {
            get { return _fullName; }
        }

        public string ShortName
        {
            get { return _shortName; }
        }

        public string FeatureId
        {
            get { return _featureId; }
        }
        public Plugin(string fullName, string shortName, string featureId)
        {
            _fullName = fullName;
            _shortName = shortName;
            _featureId = featureId;
        }
    }

    
    public class PluginController
    {
        /// <summary>
        /// A public field that Plugins reads directly. It is filled once by the constructor.
        /// </summary>
        public List<Plugin> Plugins;
        public PluginController()
        {
            Plugins = new List<Plugin>();
            InitializeModules();
        }
        
        public void InitializeModules()
        {
            try
            {
                // Clearing first lets InitializeModules be called again without duplicates.
                // GetLicensedPlugins keys its dictionary by ShortName, and Dictionary.Add throws
                // on a repeated key.
                Plugins.Clear();
                // Each feature id string is passed as it is to the license check. The short names
                // in this list are all different from one another.
                Plugins.Add(new Plugin("Crash Collection", "CC", "77a76af5-c74f-11e8-86c5-02d1be17a85f"));
                Plugins.Add(new Plugin("xQCN Operations", "DC", "3795c1a6-c678-11e8-86c5-02d1be17a85f"));
                Plugins.Add(new Plugin("EFS Explorer", "EE", "b57ca6c8-c67c-11e8-86c5-02d1be17a85f"));
                Plugins.Add(new Plugin("MBN Download", "MD", "b9750682-c67c-11e8-86c5-02d1be17a85f"));
                Plugins.Add(new Plugin("NV Browser", "NB", "b2defe57-c67c-11e8-86c5-02d1be17a85f"));
                Plugins.Add(new Plugin("Software Download", "SD", "ae5efb2c-c67c-11e8-86c5-02d1be17a85f"));
                Plugins.Add(new Plugin("Service Programming", "SP", "2be7547a-41fb-11e9-9638-028d88600cae"));
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }
        }
    }
}
