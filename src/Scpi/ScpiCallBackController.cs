/*
 * Keeps one registry of SCPI command and query callbacks keyed by SCPI name and turns it into SCPI
 * tree nodes. SetScpiCommand and SetScpiQuery add Action or Func delegates, or remove a name when
 * given null, and mark the tree as changed. BuildScpiTree then removes the old nodes and has the
 * ScpiReflector rebuild, during which the ScpiTreeChanging handler copies the registered delegates
 * into the reflector. Registrations made after a build take effect only at the next BuildScpiTree
 * call.
 */
using System;
using System.Collections.Generic;
using Agilent.Cdf.Api.ApplicationFramework;

namespace Agilent.SS.Framework.Scpi
{
    public class ScpiCallBackController : Singleton<ScpiCallBackController>
    {
        private ScpiReflector scpi;
        public ScpiReflector ScpiReflector
        {
            get { return scpi; }
        }
        /// <summary>
        /// Registered callbacks by SCPI name; the first delegate for a name stays until it is
        /// removed with null.
        /// </summary>
        private Dictionary<string, Delegate> commandCallbackDict = new Dictionary<string, Delegate>();
        private Dictionary<string, Delegate> queryCallbackDict = new Dictionary<string, Delegate>();

        /// <summary>
        /// Set by any add or removal and cleared only after a rebuild completes.
        /// </summary>
        private bool isScpiTreeNeedToChange = false;
        /// <summary>
        /// Names unregistered since the last build whose nodes must still be removed from the tree.
        /// </summary>
        private List<string> removedScpiNames = new List<string>();

        private ScpiCallBackController()
        {
            this.scpi = new ScpiReflector();
            // Without a SCPI engine no builder or tree hook is set, and BuildScpiTree then skips
            // the rebuild.
            if (InstrumentApplicationBase.ApplicationScpiEngine != null)
            {
                this.scpi.ScpiBuilder = new ScpiBuilder();
                // Runs during the reflector rebuild and copies every current registration into the
                // reflector's own callback dictionaries.
                this.scpi.ScpiTreeChanging += (sender, e) =>
                {
                    foreach (var pair in commandCallbackDict)
                        this.scpi.CommandCallbackDict.Add(pair.Key, pair.Value);
                    foreach (var pair in queryCallbackDict)
                        this.scpi.QueryCallbackDict.Add(pair.Key, pair.Value);
                };
            }
        }
        public void BuildScpiTree()
        {
            // Skips the rebuild unless a callback was added or removed since the last build, or
            // when no builder is set.
            if (!this.isScpiTreeNeedToChange || this.scpi.ScpiBuilder == null)
                return;
            // Removes every currently registered name before reflecting again so nodes are not
            // added twice; names removed from the dictionaries earlier are removed here too.
            this.scpi.ScpiBuilder.Do(builder =>
                {
                    foreach (var name in removedScpiNames)
                        ScpiBuilder.RemoveNode(name);
                    foreach (var pair in commandCallbackDict)
                        ScpiBuilder.RemoveNode(pair.Key);
                    foreach (var pair in queryCallbackDict)
                        ScpiBuilder.RemoveNode(pair.Key);
                });
            removedScpiNames.Clear();

            this.scpi.BuildScpiTree(new object(), typeof(ScpiCallBackController).ToString());
            // Reset only here, so an exception in the rebuild leaves the tree marked for another
            // attempt.
            this.isScpiTreeNeedToChange = false;   
        }
        public void SetScpiCommand(string scpiName, Action command)
        {
            AddScpiCommand(scpiName, command);
        }
        public void SetScpiCommand<T>(string scpiName, Action<T> command)
        {
            AddScpiCommand(scpiName, command);
        }
        public void SetScpiCommand<T1, T2>(string scpiName, Action<T1, T2> command)
        {
            AddScpiCommand(scpiName, command);
        }
        public void SetScpiCommand<T1, T2, T3>(string scpiName, Action<T1, T2, T3> command)
        {
            AddScpiCommand(scpiName, command);
        }
        public void SetScpiCommand<T1, T2, T3, T4>(string scpiName, Action<T1, T2, T3, T4> command)
        {
            AddScpiCommand(scpiName, command);
        }

        public void SetScpiQuery<TResult>(string scpiName, Func<TResult> command)
        {
            AddScpiQuery(scpiName, command);
        }
        public void SetScpiQuery<T1, TResult>(string scpiName, Func<T1, TResult> command)
        {
            AddScpiQuery(scpiName, command);
        }
        public void SetScpiQuery<T1, T2, TResult>(string scpiName, Func<T1, T2, TResult> command)
        {
            AddScpiQuery(scpiName, command);
        }
        public void SetScpiQuery<T1, T2, T3, TResult>(string scpiName, Func<T1, T2, T3, TResult> command)
        {
            AddScpiQuery(scpiName, command);
        }

        private void AddScpiCommand(string command, Delegate action)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            // A null delegate unregisters the name; an unknown name is ignored and leaves the flag
            // unchanged.
            if (action == null)
            {
                if (commandCallbackDict.ContainsKey(command))
                {
                    commandCallbackDict.Remove(command);
                    removedScpiNames.Add(command);
                    this.isScpiTreeNeedToChange = true;
                }
                return;
            }
            else
            {
                // Only delegates whose type name starts with System.Action are accepted, which the
                // public overloads always supply.
                if (!action.GetType().ToString().StartsWith("System.Action", StringComparison.Ordinal))
                {
                    throw new ArgumentOutOfRangeException("action");
                }

                // A name already registered keeps its first delegate: SetScpiCommand("X", a) then
                // SetScpiCommand("X", b) leaves a in place until X is removed with null.
                if (!commandCallbackDict.ContainsKey(command))
                {
                    this.isScpiTreeNeedToChange = true;
                    commandCallbackDict.Add(command, action);
                }
            }
        }
        private void AddScpiQuery(string query, Delegate func)
        {
            if (query == null)
                throw new ArgumentNullException("query");

            if (func == null)
            {
                if (queryCallbackDict.ContainsKey(query))
                {
                    queryCallbackDict.Remove(query);
                    removedScpiNames.Add(query);
                    this.isScpiTreeNeedToChange = true;
                }
                return;
            }
            else
            {
                // Same rules as AddScpiCommand, applied to System.Func delegates and the query
                // dictionary.
                if (!func.GetType().ToString().StartsWith("System.Func", StringComparison.Ordinal))
                {
                    throw new ArgumentOutOfRangeException("func");
                }

                if (!queryCallbackDict.ContainsKey(query))
                {
                    queryCallbackDict[query] = func;
                    this.isScpiTreeNeedToChange = true;
                }
            }
        }
    }
}
