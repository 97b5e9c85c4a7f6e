using System;
using System.Collections.Generic;
using System.Linq;
using Prisalix.Revit.Helpers;
using PribeMex.Common.RestClient;

namespace PribeMex.Common.Helpers
{
    /// <summary>
    /// Which server to talk to. The program's .config lists the regions in "Regions" (comma
    /// separated) and gives each one's address in "Region.&lt;name&gt;".
    /// </summary>
    public static class ServerConnection
    {
        private static string _selectedRegion;

        /// <summary>
        /// A type of the running program; its assembly's .config holds the region settings.
        /// </summary>
        public static Type Location { get; set; }

        /// <summary>
        /// The region chosen at sign-in, else the one stored with the last sign-in.
        /// </summary>
        public static string SelectedRegion
        {
            get => _selectedRegion ?? AuthenticationConnector.GetStoredRegion();
            set => _selectedRegion = value;
        }

        public static string GetSelectedRegionBaseAddress()
        {
            return ConfigHelper.GetConfigProperty("Region." + SelectedRegion, Location);
        }

        public static List<string> GetRegions()
        {
            return ConfigHelper.GetConfigProperty("Regions", Location).Split(',').Select(x => x.Trim()).ToList();
        }
    }
}
