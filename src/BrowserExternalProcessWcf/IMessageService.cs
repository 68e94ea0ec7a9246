/*
 * Declares the WCF contract a client calls to reach another process: two yes/no status checks, two
 * byte-data operations keyed by a filename string, and a call that names a function and gets back
 * an untyped result.
 */
using CefSharp;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using System.Security.Policy;
using System.Collections.Concurrent;
using CefSharp.DevTools.CSS;
using CefSharp.Handler;
using SGNodeType = SceneGraph.Core.NodeType;
using System.Dynamic;
using System.Windows.Media.Media3D;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Controls;
using System.ServiceModel;

namespace BrowserExternalProcessWcf
{
    /// <summary>
    /// InnerCall returns object, so the data contract serializer can send only runtime types it
    /// knows; each exact type, including nested forms such as double[][], must be listed here or
    /// that result can't be serialized.
    /// </summary>
    [ServiceContract]
    [ServiceKnownType(typeof(float))]
    [ServiceKnownType(typeof(double))]
    [ServiceKnownType(typeof(Dictionary<String, object>))]
    [ServiceKnownType(typeof(Dictionary<String, List<double>>))]
    [ServiceKnownType(typeof(Dictionary<String, float>))]
    [ServiceKnownType(typeof(bool))]
    [ServiceKnownType(typeof(List<object>))]
    [ServiceKnownType(typeof(List<bool>))]
    [ServiceKnownType(typeof(Dictionary<String, int>))]
    [ServiceKnownType(typeof(double[][]))]
    [ServiceKnownType(typeof(List<float>))]
    [ServiceKnownType(typeof(int))]
    [ServiceKnownType(typeof(List<int>))]
    [ServiceKnownType(typeof(List<double>))]
    [ServiceKnownType(typeof(List<List<Dictionary<string, double>>>))]
    [ServiceKnownType(typeof(Dictionary<String, double>))]
    public interface IMessageService
    {
        [OperationContract] bool Ping();
        [OperationContract] bool BrowserIsReady();
        [OperationContract] void StartDataMemoryStream(String filename);
        [OperationContract] void WriteToDataMemoryStream(String filename, byte[] data);
        /// <summary>
        /// Callers receive object and must cast it to one of the known types listed above.
        /// </summary>
        [OperationContract] object InnerCall(String function, bool needReturn, bool needPromise, bool noWait);
    }
}
