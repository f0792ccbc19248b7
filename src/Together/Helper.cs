using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using BrateRex.Qx.Extensions;
using BrateRex.Qx.Module.Common.Domain;
using BrateRex.Qx.Module.Common.Service;

namespace BrateRex.Qx.Together
{
    /// <summary>
    /// A company's options, kept in T_OPTIONSCENTRAL by company and option name.
    /// </summary>
    public static class Helper
    {
        /// <summary>Whether the call comes from the Maximo view (setting "FromMaximoView").</summary>
        public static bool FromMaximoView
        {
            get { return string.Equals(ConfigurationManager.AppSettings["FromMaximoView"], "true", StringComparison.OrdinalIgnoreCase); }
        }

        private static string Option(string companyId, string key)
        {
            T_OPTIONSCENTRAL option = SC<T_OPTIONSCENTRAL_Service>.I.GetOne(o => o.COMPANYID == companyId && o.STROPTION == key);
            return option == null ? null : option.STRVALUE;
        }

        /// <summary>An on/off option: on when its value is "1" or "true".</summary>
        public static bool PE_Check_bool(string companyId, string key)
        {
            string value = Option(companyId, key);
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        public static string getConfig_AST(string companyId, string key)
        {
            return Option(companyId, key);
        }

        public static string PE_Config_Cancel(string companyId, string key)
        {
            return Option(companyId, key);
        }

        public static string GetUserAddWorkFlow(string key, string companyId)
        {
            return Option(companyId, key);
        }

        /// <summary>The comma-separated values of an option; empty when it is not set.</summary>
        public static List<string> getConfig_ST(string companyId, string key)
        {
            return (Option(companyId, key) ?? "").Split(',').Select(v => v.Trim()).Where(v => v != "").ToList();
        }

        public static List<string> PE_Check_FZ_ST(string companyId, string key)
        {
            return getConfig_ST(companyId, key);
        }

        /// <summary>
        /// The class of an isolation card's status: "1" when the option OP_Phone_ICST1 lists it,
        /// "2" when OP_Phone_ICST2 does, else "".
        /// </summary>
        public static string OP_Phone_ICST(string companyId, string icStatus)
        {
            if (getConfig_ST(companyId, "OP_Phone_ICST1").Contains(icStatus)) return "1";
            if (getConfig_ST(companyId, "OP_Phone_ICST2").Contains(icStatus)) return "2";
            return "";
        }
    }
}
