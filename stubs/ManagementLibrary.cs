// Replacement for the management library the provider is written against: provider registration
// and managed mode, logging, request document parsing and response documents. Request documents:
//   <get rollback="false"><item name="PeakPower"/></get>
//   <put><item name="PeakPower">{json}</item></put>
//   <exec><method name="SetComponentManagedMode"><parameter name="managed">True</parameter></method></exec>
// The rollback attribute is optional on each; a response is the request's root name with "Response"
// appended, its code, and one element per directive with its code and info.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Linq;
using com.hp.siam.models;

namespace com.hp.siam
{
    public static class State
    {
        public static readonly Logger logger = new Logger();
        public static readonly ManagedMode managedMode = new ManagedMode();

        public static bool IsRegistered { get; private set; }

        public static string RegisteredProviderCorrelationIdentifier { get; private set; }

        public static bool IsManaged { get; internal set; }

        public static void Register(string identifier, string name, string version, string publisher, string correlationId, Guid guid)
        {
            RegisteredProviderCorrelationIdentifier = correlationId;
            IsRegistered = true;
            logger.information(string.Format("Registered {0} ({1}) {2} of {3}, {4}", name, identifier, version, publisher, correlationId));
        }
    }

    public class ManagedMode
    {
        /// <summary>
        /// Takes the exec's first parameter, True or False, as the registered provider's managed mode.
        /// </summary>
        public bool SetComponentManagedMode(SiamExec exec, string correlationId)
        {
            string value = exec.Parameters.Select(p => p.Value).FirstOrDefault();
            if (!State.IsRegistered || correlationId != State.RegisteredProviderCorrelationIdentifier || (value != "True" && value != "False"))
                return false;
            State.IsManaged = value == "True";
            return true;
        }
    }

    /// <summary>
    /// Writes through System.Diagnostics.Trace. A message without args is written as it is, since
    /// it may hold a whole document.
    /// </summary>
    public class Logger
    {
        public void verbose(string format, params object[] args)
        {
            Write("verbose", format, args);
        }

        public void information(string message)
        {
            Write("information", message);
        }

        public void warning(string message)
        {
            Write("warning", message);
        }

        public void tracein([CallerMemberName] string member = "")
        {
            Write("tracein", member);
        }

        public void traceout(string format, params object[] args)
        {
            Write("traceout", format, args);
        }

        private static void Write(string category, string format, params object[] args)
        {
            Trace.WriteLine(args.Length == 0 ? format : string.Format(format, args), category);
        }
    }
}

namespace com.hp.siam.contracts
{
    public interface IzGenericSingletonServiceContract
    {
    }
}

namespace com.hp.siam.core
{
    public abstract class SW_ManagedServiceBase
    {
        public abstract string Publisher { get; }

        public abstract string Description { get; }

        public virtual string ID { get; set; }
    }

    public class DocumentParser
    {
        public DocumentDispositionCode DecodeRequestDirectives(string xmlDocument, out List<SiamDirective> directives, out bool rollback, SiamRequestDirectiveType type)
        {
            directives = new List<SiamDirective>();
            rollback = false;
            XElement root;
            try
            {
                root = XElement.Parse(xmlDocument);
            }
            catch (XmlException)
            {
                return DocumentDispositionCode.CommunicationDispositionCode_MalformedDocument;
            }
            if (root.Name != type.ToString())
                return DocumentDispositionCode.CommunicationDispositionCode_WrongDocumentType;

            bool.TryParse((string)root.Attribute("rollback"), out rollback);
            if (type == SiamRequestDirectiveType.exec)
                directives.AddRange(root.Elements("method").Select(method => new SiamExec
                {
                    Method = NameOf(method),
                    Parameters = method.Elements("parameter").Select(p => new SiamExecParameter { Name = NameOf(p), Value = p.Value }).ToList()
                }));
            else if (type == SiamRequestDirectiveType.put)
                directives.AddRange(root.Elements("item").Select(item => new SiamPut { Name = NameOf(item), Value = item.Value }));
            else
                directives.AddRange(root.Elements("item").Select(item => new SiamGet { Name = NameOf(item) }));
            return DocumentDispositionCode.CommunicationDispositionCode_Success;
        }

        private static string NameOf(XElement element)
        {
            return (string)element.Attribute("name") ?? "";
        }
    }
}

namespace com.hp.siam.models
{
    public enum SiamRequestDirectiveType
    {
        get,
        put,
        exec
    }

    /// <summary>
    /// Answers a whole document. Its failures differ from every ItemDispositionCode, since a task
    /// returns either.
    /// </summary>
    public enum DocumentDispositionCode
    {
        CommunicationDispositionCode_Success = 0,
        CommunicationDispositionCode_MalformedDocument = 100,
        CommunicationDispositionCode_WrongDocumentType = 101
    }

    public enum ItemDispositionCode
    {
        ItemDispositionCode_Success = 0,
        ItemDispositionCode_RollbackDenied = 1,
        ItemDispositionCode_NoSuchParameter = 2,
        ItemDispositionCode_WMIError = 3,
        ItemDispositionCode_Denied = 4
    }

    public class SiamDirective
    {
        public static readonly Dictionary<ItemDispositionCode, string> ItemDispositionCodeDictionary = new Dictionary<ItemDispositionCode, string>
        {
            { ItemDispositionCode.ItemDispositionCode_Success, "Success" },
            { ItemDispositionCode.ItemDispositionCode_RollbackDenied, "Rollback denied" },
            { ItemDispositionCode.ItemDispositionCode_NoSuchParameter, "No such parameter" },
            { ItemDispositionCode.ItemDispositionCode_WMIError, "Setting could not be read or written" },
            { ItemDispositionCode.ItemDispositionCode_Denied, "Access denied" }
        };
    }

    public class SiamGet : SiamDirective
    {
        public string Name { get; set; }
    }

    public class SiamPut : SiamDirective
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    public class SiamExec : SiamDirective
    {
        public string Method { get; set; }

        public IList<SiamExecParameter> Parameters { get; set; }
    }

    public class SiamExecParameter
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    public abstract class SiamItemResponse
    {
        public int Code { get; set; }

        public string Info { get; set; }

        internal XElement ToElement(string elementName, string name, string interpretAs, string value)
        {
            return new XElement(elementName, new XAttribute("name", name ?? ""), new XAttribute("code", Code),
                interpretAs == null ? null : new XAttribute("interpretAs", interpretAs), new XAttribute("info", Info ?? ""), value);
        }

        internal abstract XElement ToElement();
    }

    public class SiamGetItemResponse : SiamItemResponse
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string InterpretAs { get; set; }

        internal override XElement ToElement()
        {
            return ToElement("item", Name, InterpretAs, Value);
        }
    }

    public class SiamPutItemResponse : SiamItemResponse
    {
        public string Name { get; set; }

        internal override XElement ToElement()
        {
            return ToElement("item", Name, null, null);
        }
    }

    public class SiamExecResponseMethodItem : SiamItemResponse
    {
        public string Method { get; set; }

        internal override XElement ToElement()
        {
            return ToElement("method", Method, null, null);
        }
    }

    public abstract class SiamResponse<T> where T : SiamItemResponse
    {
        private readonly string documentName;

        protected SiamResponse(string documentName)
        {
            this.documentName = documentName;
        }

        public List<T> responses { get; set; }

        public DocumentDispositionCode toXml(DocumentDispositionCode code, out string xml)
        {
            xml = new XElement(documentName, new XAttribute("code", (int)code), responses.Select(r => r.ToElement())).ToString();
            return code;
        }
    }

    public class SiamGetResponse : SiamResponse<SiamGetItemResponse>
    {
        public SiamGetResponse() : base("getResponse") { }
    }

    public class SiamPutResponse : SiamResponse<SiamPutItemResponse>
    {
        public SiamPutResponse() : base("putResponse") { }
    }

    public class SiamExecResponse : SiamResponse<SiamExecResponseMethodItem>
    {
        public SiamExecResponse() : base("execResponse") { }
    }
}
