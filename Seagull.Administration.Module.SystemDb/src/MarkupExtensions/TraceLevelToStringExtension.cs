/*
 * A XAML markup extension that supplies one shared dictionary mapping four TraceLevel values to
 * localized display text; ProvideValue and GetEnumList both return that same instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Markup;
using Seagull.Administration.Module.SystemDb.Properties;

namespace Seagull.Administration.Module.SystemDb.MarkupExtensions
{
    internal class TraceLevelToStringExtension : MarkupExtension
    {
        /// <summary>
        /// Built once when the type is first used, so the resource strings are read only at that
        /// time. TraceLevel.Off has no entry. The keys are boxed TraceLevel values, so a lookup
        /// only matches when the key is a TraceLevel.
        /// </summary>
        private static Dictionary<Object, String> _dict = new Dictionary<object, string>()
                                                      {
                                                          {TraceLevel.Info, Resources.TraceLevel_Info},
                                                          {TraceLevel.Warning, Resources.TraceLevel_Warning},
                                                          {TraceLevel.Error, Resources.TraceLevel_Error},
                                                          {TraceLevel.Verbose, Resources.TraceLevel_Verbose}
                                                      };


        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return GetEnumList();
        }

        public Dictionary<object, string> GetEnumList()
        {
            return _dict;
        }
    }
}
