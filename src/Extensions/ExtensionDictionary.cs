/*
 * Merges one dictionary into another in place, skipping keys the target already has and logging
 * each one it skips.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.VerifonePaymentPlugin.Extensions
{
    internal static class ExtensionDictionary
    {
        internal static void AddRange<T, S>(this Dictionary<T, S> source, Dictionary<T, S> collection)
        {
            if (collection == null)
            {
                PluginLog.DebugError(PluginContext.Log, "Collection is null");
                // A null collection is logged and then rejected with ArgumentNullException, before
                // the target is changed.
                throw new ArgumentNullException("Collection is null");
            }
            foreach (var item in collection)
            {
                // An existing key keeps its value and is only logged: {a:1} merged with {a:2, b:3}
                // gives {a:1, b:3}.
                if (!source.ContainsKey(item.Key))
                {
                    source.Add(item.Key, item.Value);
                }
                else
                {
                    PluginLog.DebugError(PluginContext.Log, $"item.Key {item.Key} : item.Value {item.Value}. already added");
                }
            }
        }
    }
}
