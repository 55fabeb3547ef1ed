/*
 * Exposes a singleton WMI management class through which SIAM reads and changes a peak-shift
 * schedule and a battery threshold, using three XML-in, XML-out tasks: get, put and exec. Each
 * task decodes its request into directives with DocumentParser and refuses any request that asks
 * for rollback. It then hands each directive to an evaluate method that switches on the
 * upper-cased name, and serializes the per-item results into one response document. The evaluate
 * methods call CaslCommand Get and Set; on the SIAM side, peak-power values travel as JSON and are
 * converted to and from CASL schedule XML with JsonHelper and XmlHelper. The shared State object
 * supplies registration, logging and the managed flag. An installer class at the end keeps a copy
 * of the generated MOF file when installation commits.
 */
using System;
using System.Management.Instrumentation;
using System.Reflection;
using com.hp.siam;
using com.hp.siam.core;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.IO;
using com.hp.siam.contracts;
using com.hp.siam.models;
using System.Runtime.InteropServices;
using hputilsLib;
using System.Diagnostics;

namespace PowerManagerProvider
{
    /// <summary>
    /// Singleton = true publishes one keyless WMI instance, so clients reach these probes and tasks
    /// without supplying a key.
    /// </summary>
    [ManagementEntity(Name = "SW_PeakShift",Singleton = true)]
    [ManagementQualifier("Description", Value = "Peak shift settings manager.")]
    public sealed class SW_PeakShift : SW_ManagedServiceBase, IzGenericSingletonServiceContract
    {
        /// <summary>
        /// These constants identify the provider: they are reported by the probes below, passed to
        /// State.Register, and returned by the "ID" and "VERSION" get directives.
        /// </summary>
        internal const string name = "Example Peak Shift Provider";
        internal const string identifier = "peakshift-provider";
        internal const string version = "1.0.55.0";
        /// <summary>
        /// correlationId serves as the ID probe value, as the correlation identifier given to
        /// State.Register, and as the value of the "ID" get item, so changing it changes all three
        /// together.
        /// </summary>
        internal const string correlationId = "311CAF1B-D15C-4380-A0FD-1A889A29BEAC";
        internal const string publisher = "Example Inc.";

        #region Constructor
        /// <summary>
        /// SW_PeakShift() constructor.  This populates the properties that get reported about the provider
        /// </summary>
        [ManagementBind]
        public SW_PeakShift()
        {
            // Any exception during registration is caught and logged, so WMI still receives an
            // instance; its probes keep working even if registration did not complete.
            try
            {
                // The assignment goes through the ID member, but the getter below returns
                // correlationId regardless of what was stored.
                this.ID = SW_PeakShift.correlationId;

                Assembly assembly = Assembly.GetExecutingAssembly();

                //if this provider has not been registered yet, register it with SIAM
                if (!State.IsRegistered)
                {
                    // Registration is guarded by State.IsRegistered, so binding again does not
                    // repeat it once State records the provider as registered.
                    State.Register(
                        SW_PeakShift.identifier,
                        SW_PeakShift.name,
                        SW_PeakShift.version,
                        SW_PeakShift.publisher,
                        SW_PeakShift.correlationId,
                        assembly.GetType().GUID);
                }

                State.logger.verbose("Initialized {0} Successfully!", SW_PeakShift.name);
            }
            catch (Exception e)
            {
                State.logger.verbose("Error initializing SW_PeakShift: ", e);
            }
        }
        #endregion


        #region Probes
        /// <summary>
        /// Publisher, Description and ID override base members and return the constants directly,
        /// so they report the same values whatever base state holds.
        /// </summary>
        [ManagementProbe,
        ManagementQualifier("Description", Value = "Publisher name")]
        public override string Publisher
        {
            get
            {
                return SW_PeakShift.publisher;
            }
        }

        [ManagementProbe,
        ManagementQualifier("Description", Value = "Provider description")]
        public override String Description
        {
            get
            {
                return SW_PeakShift.name;
            }
        }

        [ManagementProbe,
        ManagementQualifier("Description", Value = "Provider ID")]
        public override String ID
        {
            get
            {
                return SW_PeakShift.correlationId;
            }
        }

        [ManagementProbe,
        ManagementQualifier("Description", Value = "Host process ID")]
        public int HostProcessId
        {
            get
            {
                // Reports the OS process ID of whichever process currently hosts the provider, so
                // a client can tell which host instance answered.
                return System.Diagnostics.Process.GetCurrentProcess().Id;
            }
        }

        [ManagementProbe,
        ManagementQualifier("Description", Value = "Provider version")]
        public string Version
        {
            get
            {
                return SW_PeakShift.version;
            }
        }

        //This probe allows selectors to see whether the provider believes that it is managing any components
        [ManagementProbe,
        ManagementQualifier("Description", Value = "SIAM Managed state")]
        public string IsManaged
        {
            get
            {
                try
                {
                    // The probe returns State.IsManaged as text, or null if reading it throws;
                    // that failure is logged and not rethrown to the WMI caller.
                    string isManaged = State.IsManaged.ToString();

                    State.logger.verbose("Reading IsManaged: ", isManaged);

                    return isManaged;
                }
                catch (Exception e)
                {
                    State.logger.verbose("Error retrieving IsManaged: ", e);
                }

                return null;
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Implementation of the GET Method.
        /// </summary>
        /// <param name="xmlDocument">Input document</param>
        /// <param name="xmlResponse">Output document</param>
        /// <returns>Zero if no errors</returns>
        [ManagementTask]
        public static int get(string xmlDocument, out String xmlResponse)
        {
            State.logger.verbose("Received get: " + xmlDocument);
            // The response collects one item per directive, in request order, and is serialized
            // only after every directive is evaluated. Getter errors that are caught become
            // per-item WMIError codes, while any other exception ends the whole call with WMIError
            // and an empty response.
            SiamGetResponse getResponse = new SiamGetResponse()
            {
                responses = new List<SiamGetItemResponse>()
            };

            try
            {
                DocumentParser parser = new DocumentParser();

                State.logger.verbose("Received GET document: ", xmlDocument);
                //Extracts the parameters from the input and puts in a collection.
                //Also sets the rollback boolean -- if the input said that it supports rollback
                List<SiamDirective> requestDirectives;
                Boolean supportsRollback;
                // The get directive type makes the parser build get directives, which the loop
                // below casts to SiamGet; supportsRollback reflects the request's rollback flag.
                DocumentDispositionCode ddc = parser.DecodeRequestDirectives(xmlDocument,
                    out requestDirectives,
                    out supportsRollback,
                SiamRequestDirectiveType.get);
                

                //Checks if an error occurs
                if (ddc != DocumentDispositionCode.CommunicationDispositionCode_Success)
                {
                    // On a decode failure, the parser's own DocumentDispositionCode becomes the
                    // task result, with an empty response and no items evaluated.
                    State.logger.verbose("getRequestDirective failed to process input");
                    xmlResponse = "";
                    return (Int32)ddc;
                }

                //Get does not support rollback
                if (supportsRollback == true)
                {
                    // A rollback request is rejected whole before any directive is evaluated; the
                    // result is an ItemDispositionCode cast to int, sharing the same return
                    // channel as document codes.
                    State.logger.verbose("Rollback not supported on a get operation");
                    xmlResponse = "";
                    return (Int32)ItemDispositionCode.ItemDispositionCode_RollbackDenied;
                }

                State.logger.verbose("Found {0} directives", requestDirectives.Count);
                //Evaluates every directive and sets a response
                foreach (SiamGet item in requestDirectives)
                {
                    // The foreach casts each SiamDirective to SiamGet, so a directive of another
                    // type throws InvalidCastException and the catch below turns the whole call
                    // into WMIError.
                    State.logger.verbose("Adding directive {0}", item.Name); 
                    getResponse.responses.Add(evaluateGetOperation(item));
                }
            }
            catch (Exception e)
            {
                // This catch also receives exceptions from the getters other than IOException and
                // UnauthorizedAccessException, such as XML deserialization errors in getPeakPower.
                State.logger.verbose("Error in get method: ", e);
                xmlResponse = "";
                return (Int32)ItemDispositionCode.ItemDispositionCode_WMIError;
            }

            // toXml runs outside the try, so its code becomes the task result and any exception it
            // throws is not caught here.
            return (Int32)getResponse.toXml(DocumentDispositionCode.CommunicationDispositionCode_Success, out xmlResponse);
        }

        /// <summary>
        /// Implementation of the PUT Method.
        /// </summary>
        /// <param name="xmlDocument">Input document</param>
        /// <param name="xmlResponse">Output document</param>
        /// <returns>Zero if no errors</returns>
        [ManagementTask]
        public static int put(string xmlDocument, out String xmlResponse)
        {
            // Follows the same decode, rollback-refusal and per-directive flow as get, but each
            // directive is a SiamPut and only the peak-power key is writable.
            State.logger.verbose("Received put: " + xmlDocument);
            SiamPutResponse putResponse = new SiamPutResponse()
            {
                responses = new List<SiamPutItemResponse>()
            };

            try
            {
                DocumentParser parser = new DocumentParser();

                List<SiamDirective> requestDirectives;
                Boolean supportsRollback;
                DocumentDispositionCode ddc = parser.DecodeRequestDirectives(xmlDocument,
                    out requestDirectives,
                    out supportsRollback,
                SiamRequestDirectiveType.put);

                //Checks if an error occurs
                if (ddc != DocumentDispositionCode.CommunicationDispositionCode_Success)
                {
                    State.logger.verbose("putRequestDirectives failed to process input");
                    xmlResponse = "";
                    return (Int32)ddc;
                }

                //Put does not support rollback
                if (supportsRollback == true)
                {
                    // Rollback is refused before any setting is written, so a rejected put changes
                    // nothing.
                    State.logger.verbose("Rollback not supported");
                    xmlResponse = "";
                    return (Int32)ItemDispositionCode.ItemDispositionCode_RollbackDenied;
                }

                //Evaluates every directive and sets a response
                foreach (SiamPut item in requestDirectives)
                {
                    // Directives are applied one at a time as they arrive, so an earlier item's
                    // write stays in effect even if a later item fails.
                    putResponse.responses.Add(evaluatePutOperation(item));
                }

            }
            catch (Exception e)
            {
                // An exception here can come after some items were already written through CASL;
                // those writes stay, and the caller receives only WMIError with an empty response.
                State.logger.verbose("Error in put method: ", e);
                xmlResponse = "";
                return (Int32)ItemDispositionCode.ItemDispositionCode_WMIError;
            }
            return (Int32)putResponse.toXml(DocumentDispositionCode.CommunicationDispositionCode_Success, out xmlResponse);
        }

        /// <summary>
        /// Implementation of the EXEC Method.
        /// </summary>
        /// <param name="xmlDocument">Input document</param>
        /// <param name="xmlResponse">Output document</param>
        /// <returns>Zero if no errors</returns>
        [ManagementTask]
        public static int exec(string xmlDocument, out string xmlResponse)
        {
            // tracein is paired with the traceout at the end, which only the success path reaches;
            // the early returns and the catch skip traceout.
            State.logger.tracein();

            int value;
            DocumentParser parser = new DocumentParser();
            var execResponse = new SiamExecResponse()
            {
                responses = new List<SiamExecResponseMethodItem>()
            };

            try
            {
                // Decodes exec directives; rollback is read into a local and rejected below, as in
                // get and put.
                DocumentDispositionCode ddc = parser.DecodeRequestDirectives(xmlDocument, out List<SiamDirective> requestDirectives, out bool rollback, SiamRequestDirectiveType.exec);

                //Checks if an error occurs
                if (ddc != DocumentDispositionCode.CommunicationDispositionCode_Success)
                {
                    State.logger.verbose("DecodeRequestDirectives failed to process input. Response = {0}", ddc);
                    xmlResponse = "";
                    return (Int32)ddc;
                }
                //Exec does not support rollback
                else if (rollback == true)
                {
                    State.logger.warning("Rollback not supported");
                    xmlResponse = "";
                    return (Int32)ItemDispositionCode.ItemDispositionCode_RollbackDenied;
                }
                else
                {
                    State.logger.verbose("Found {0} directives", requestDirectives.Count);
                    //Evaluates every directive and sets a response
                    foreach (SiamDirective item in requestDirectives)
                    {
                        // Each directive is cast to SiamExec, so a directive of another type
                        // throws and the catch turns the whole call into WMIError.
                        SiamExec current = (SiamExec)item;
                        // This comparison is case-sensitive, while evaluateExecOperation
                        // upper-cases the method. A method sent as "setcomponentmanagedmode"
                        // therefore skips the managed-mode update and nested put here, but still
                        // reaches the SETCOMPONENTMANAGEDMODE case below.
                        if (current.Method.Equals("SetComponentManagedMode"))
                        {
                            // State.managedMode applies the change for this provider's registered
                            // correlation identifier first. If it returns false, the directive
                            // gets a NoSuchParameter item and nothing else in it runs.
                            if (!State.managedMode.SetComponentManagedMode(current, State.RegisteredProviderCorrelationIdentifier))
                            {
                                SiamExecResponseMethodItem errorItem = new SiamExecResponseMethodItem()
                                {
                                    Code = (int)ItemDispositionCode.ItemDispositionCode_NoSuchParameter,
                                    Method = current.Method,
                                    Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.ItemDispositionCode_NoSuchParameter]
                                };
                                execResponse.responses.Add(errorItem);
                                // continue skips evaluateExecOperation, so a rejected directive
                                // produces exactly one response item.
                                continue;
                            }
                            else
                            {
                                // Parameters is cast to List<SiamExecParameter>, and every
                                // parameter named exactly "put" carries a nested put document;
                                // these run in parameter order.
                                foreach (SiamExecParameter parameter in (List<SiamExecParameter>)current.Parameters)
                                {
                                    if (parameter.Name.Equals("put") == true)
                                    {
                                        // A "put" parameter whose value is null or empty is logged
                                        // and skipped, so it writes nothing.
                                        if (!string.IsNullOrEmpty(parameter.Value))
                                        {
                                            State.logger.verbose("SetComponentManagedMode(), b.Name = {0}", parameter.Name);
                                            State.logger.verbose("SetComponentManagedMode(), b.Value = {0}", parameter.Value);
                                            string strPUTXMLDoc = parameter.Value;
                                            State.logger.verbose("SetComponentManagedMode(), strPUTXMLDoc = {0}", strPUTXMLDoc);
                                            // The nested put writes its items through the same
                                            // path as a direct put. Its return code is not
                                            // examined, and the xmlResponse it sets is overwritten
                                            // by the exec response at the end.
                                            put(strPUTXMLDoc, out xmlResponse);
                                        }
                                        else
                                        {
                                            State.logger.verbose("SetComponentManagedMode(), b.Value is empty");
                                        }
                                    }
                                }
                            }
                        }

                        State.logger.verbose("Adding directive {0}", current.Method);
                        // Every directive that reaches this line is evaluated, including an
                        // accepted SetComponentManagedMode. For that method,
                        // setComponentManagedMode also runs with the first parameter's value after
                        // any nested puts.
                        execResponse.responses.Add(evaluateExecOperation(current));
                    }
                }
            }
            catch (System.Exception e)
            {
                // Items handled before the exception, including writes from nested puts and the
                // managed-mode change, stay in effect; the caller receives WMIError and an empty
                // response.
                State.logger.verbose("Error in exec method: ", e);
                xmlResponse = "";
                return (Int32)ItemDispositionCode.ItemDispositionCode_WMIError;
            }
            value = (Int32)execResponse.toXml(DocumentDispositionCode.CommunicationDispositionCode_Success, out xmlResponse);
            State.logger.traceout("iRet = {0}", value);
            return value;
        }

        #region Operation evaluation
        /// <summary>
        /// Evaluates each operation in an exec command and returns a response.
        /// </summary>
        /// <param name="operation">Operation to evaluate-</param>
        /// <returns>Operation response</returns>
        private static SiamExecResponseMethodItem evaluateExecOperation(SiamExec operation)
        {
            // Upper-casing makes the match case-insensitive: "SetComponentManagedMode" and
            // "setcomponentmanagedmode" both become "SETCOMPONENTMANAGEDMODE", while the original
            // spelling is echoed in Method.
            string methodName = operation.Method.ToUpper();

            switch (methodName)
            {
                case "SETCOMPONENTMANAGEDMODE":
                    // Takes the value of the first parameter, whatever its name; with an empty
                    // parameter list the indexer throws ArgumentOutOfRangeException, which exec's
                    // catch turns into WMIError. Code and Info both come from the same status.
                    ItemDispositionCode status = setComponentManagedMode(((List<SiamExecParameter>)operation.Parameters)[0].Value);
                    return new SiamExecResponseMethodItem()
                    {
                        Code = (int)status,
                        Method = operation.Method,
                        Info = SiamDirective.ItemDispositionCodeDictionary[status]
                    };
                // Any other method yields NoSuchParameter for that item only, so other directives
                // in the same exec are still answered.
                default:
                    //Generic not implemented item disposition response for operations
                    return new SiamExecResponseMethodItem()
                    {
                        Code = Convert.ToInt32(ItemDispositionCode.ItemDispositionCode_NoSuchParameter),
                        Method = operation.Method,
                        Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.ItemDispositionCode_NoSuchParameter]
                    };
            }
        }

        /// <summary>
        /// Evaluates each operation in a get command and returns a response.
        /// </summary>
        /// <param name="operation">Operation to evaluate-</param>
        /// <returns>Operation response</returns>
        private static SiamGetItemResponse evaluateGetOperation(SiamGet operation)
        {
            SiamGetItemResponse ret;
            // The name is upper-cased for matching, but each response item echoes the name as
            // sent. For example, "Version" matches the "VERSION" case and is returned as
            // "Version".
            string methodName = operation.Name.ToUpper();

            switch (methodName)
            {
                case PowerManagerConstants.PEAKSHIFTKEY:
                    ItemDispositionCode peakShiftCode = ItemDispositionCode.ItemDispositionCode_Success;
                    // An empty string is the only failure signal from the getter; it sets the code
                    // to WMIError while Value still carries the empty string. A schedule that CASL
                    // returns as empty text is reported the same way.
                    string sPeakShiftValue = getPeakShiftSchedule();

                    //Empty string -- can't find the parameter = error
                    if (sPeakShiftValue == string.Empty)
                    {
                        peakShiftCode = ItemDispositionCode.ItemDispositionCode_WMIError;
                    }

                    // This is the only item that sets InterpretAs, marking the raw schedule text
                    // from CASL as a string.
                    ret = new SiamGetItemResponse()
                            {
                                Code = (int)peakShiftCode,
                                Name = operation.Name,
                                Value = sPeakShiftValue,
                                InterpretAs = "string",
                                Info = SiamDirective.ItemDispositionCodeDictionary[peakShiftCode]
                            };
                    break;
                case PowerManagerConstants.THRESHOLDKEY:
                    ItemDispositionCode batterySwitchThresholdCode = ItemDispositionCode.ItemDispositionCode_Success;
                    // The threshold is returned as raw text from CASL and follows the same rule:
                    // empty text means WMIError.
                    string sBatterySwitchThreshold = getBatterySwitchThreshold();

                    //Empty string -- can't find the parameter = error
                    if (sBatterySwitchThreshold == string.Empty)
                    {
                        batterySwitchThresholdCode = ItemDispositionCode.ItemDispositionCode_WMIError;
                    }

                    ret = new SiamGetItemResponse()
                            {
                                Code = (int)batterySwitchThresholdCode,
                                Name = operation.Name,
                                Value = sBatterySwitchThreshold,
                                Info = SiamDirective.ItemDispositionCodeDictionary[batterySwitchThresholdCode]
                            };
                    break;
                case PowerManagerConstants.PEAKPOWERKEY:
                    ItemDispositionCode peakPowerValueCode = ItemDispositionCode.ItemDispositionCode_Success;
                    // Peak power combines the schedule and the threshold into one JSON value; an
                    // IO or access failure in either CASL read yields an empty string and
                    // therefore WMIError.
                    string sPeakPowerValue = getPeakPower();

                    //Empty string -- can't find the parameter = error
                    if (sPeakPowerValue == string.Empty)
                    {
                        peakPowerValueCode = ItemDispositionCode.ItemDispositionCode_WMIError;
                    }

                    ret = new SiamGetItemResponse()
                            {
                                Code = (int)peakPowerValueCode,
                                Name = operation.Name,
                                Value = sPeakPowerValue,
                                Info = SiamDirective.ItemDispositionCodeDictionary[peakPowerValueCode]
                            };
                    break;
                case PowerManagerConstants.MANAGEDMODEKEY:
                    // The managed state needs no CASL call and always reports Success, with Value
                    // set to the text form of State.IsManaged.
                    ItemDispositionCode isManagedCode = ItemDispositionCode.ItemDispositionCode_Success;

                    ret = new SiamGetItemResponse()
                    {
                        Code = (int)isManagedCode,
                        Name = operation.Name,
                        Value = State.IsManaged.ToString(),
                        Info = SiamDirective.ItemDispositionCodeDictionary[isManagedCode]
                    };
                    break;
                case "ID":
                    // ID and VERSION return the provider constants and always report Success.
                    ItemDispositionCode identifierCode = ItemDispositionCode.ItemDispositionCode_Success;

                    ret = new SiamGetItemResponse()
                    {
                        Code = (int)identifierCode,
                        Name = operation.Name,
                        Value = SW_PeakShift.correlationId,
                        Info = SiamDirective.ItemDispositionCodeDictionary[identifierCode]
                    };
                    break;
                case "VERSION":
                    ItemDispositionCode versionCode = ItemDispositionCode.ItemDispositionCode_Success;

                    ret = new SiamGetItemResponse()
                    {
                        Code = (int)versionCode,
                        Name = operation.Name,
                        Value = SW_PeakShift.version,
                        Info = SiamDirective.ItemDispositionCodeDictionary[versionCode]
                    };
                    break;
                default:
                    // An unknown name gets NoSuchParameter with an empty Value rather than failing
                    // the whole get, so the other items in the request are still answered.
                    ret = new SiamGetItemResponse()
                    {
                        Code = Convert.ToInt32(ItemDispositionCode.ItemDispositionCode_NoSuchParameter),
                        Name = operation.Name,
                        Value = "",
                        Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.ItemDispositionCode_NoSuchParameter]
                    };
                    break;
            }

            return ret;
        }
        
        /// <summary>
        /// Evaluates each operation in a put command and returns a response.
        /// </summary>
        /// <param name="operation">Operation to evaluate-</param>
        /// <returns>Operation response</returns>
        private static SiamPutItemResponse evaluatePutOperation(SiamPut operation)
        {
            // Only the peak-power key is writable; any other name falls through to
            // NoSuchParameter. Put responses carry a code and info but no Value.
            string methodName = operation.Name.ToUpper();

            switch (methodName)
            {
                case PowerManagerConstants.PEAKPOWERKEY:
                    // The JSON value is passed unchanged to setPeakPower, whose status becomes
                    // both Code and Info.
                    ItemDispositionCode code = setPeakPower(operation.Value);
                    return new SiamPutItemResponse()
                    {
                        Code = (int)code,
                        Name = operation.Name,                        
                        Info = SiamDirective.ItemDispositionCodeDictionary[code]
                    };
            } 
            //Generic not implemented item disposition response for operations
            return new SiamPutItemResponse()
            {
                Code = Convert.ToInt32(ItemDispositionCode.ItemDispositionCode_NoSuchParameter),
                Name = operation.Name,
                Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.ItemDispositionCode_NoSuchParameter]
            };
        }
        #endregion
        #region Casl Calls

        /// <summary>
        ///Method that calls CASL's method for setting the Peak Power parameter.
        /// </summary>
        /// <param name="peakPowerValue">New value for the parameter.</param>
        /// <returns>Response code.</returns>
        private static ItemDispositionCode setPeakPower(string peakPowerValue)
        {
            State.logger.information("Setting PeakPower (Peak shift & switch to AC power battery threshold).");
            State.logger.information(peakPowerValue);
            try
            {
                // The JSON is parsed twice, once inside GetXmlFromJson for the schedule and once
                // below for the threshold. Both conversions finish before any Set, so malformed
                // JSON or a bad threshold fails before anything is written.
                var setCasl = new CaslCommand();
                var peakShiftValue = GetXmlFromJson(peakPowerValue);
                // Convert.ToUInt32 turns text such as "30" into 30; non-numeric text throws
                // FormatException and negative or oversized values throw OverflowException, and
                // the general catch maps both to WMIError.
                var threshold = Convert.ToUInt32(JsonHelper.ReadToObject(peakPowerValue).ShiftToACPower);
                // The schedule is written first and the threshold second; if the threshold Set
                // throws after the schedule Set succeeded, the new schedule stays in place and an
                // error code is returned.
                setCasl.Set(PowerManagerConstants.PEAKSHIFTCASLCOMMAND, peakShiftValue);

                setCasl.Set(PowerManagerConstants.THRESHOLDCASLCOMMAND, threshold);
                return ItemDispositionCode.ItemDispositionCode_Success;
            }
            catch (IOException ex)
            {
                State.logger.verbose("ERROR: " + ex.Message);
                return ItemDispositionCode.ItemDispositionCode_WMIError; 
            }
            catch (UnauthorizedAccessException ex)
            {
                // Access failures map to Denied, the only path here that reports a permission
                // problem separately from WMIError.
                State.logger.verbose("ERROR: " + ex.Message);
                return ItemDispositionCode.ItemDispositionCode_Denied; 
            }
            catch (Exception ex)
            {
                // All remaining failures, including JSON parsing and threshold conversion errors,
                // are reported as WMIError.
                State.logger.verbose("ERROR: " + ex.Message);
                return ItemDispositionCode.ItemDispositionCode_WMIError;
            }
        }

        /// <summary>
        ///Method that calls setting the Power Control Component Management mode.
        /// Once managed mode is set to false, panel requires the peak shift be reset to 'not set'
        /// </summary>
        /// <param name="value">New value for the parameter.</param>
        /// <returns>Response code.</returns>
        private static ItemDispositionCode setComponentManagedMode(string value)
        {
            // Only the exact text "False" triggers the reset; "false", "FALSE" or "True" return
            // Success without calling CASL. A null value throws on Equals and is reported as
            // WMIError.
            State.logger.information("Setting Management mode...");
            State.logger.information(value);
            try
            {
                //if the set is false, reset the peakshift schedule to empty state
                if (value.Equals("False"))
                {
                    // Data is created but no day is set, so the serialized schedule lists no time
                    // spans; this empty schedule is what the reset writes.
                    SetPeakShiftTimesInput input = new SetPeakShiftTimesInput()
                    {
                        Input = new Input()
                        {
                            Data = new Data()
                        }
                    };

                    // The serializer options match those in GetXmlFromJson, so this XML has the
                    // same shape as a peak-power put whose JSON sets no days.
                    string xmlInput = XmlHelper.SerializeToXmlString(input, new System.Text.UTF8Encoding(), true);

                    var setCasl = new CaslCommand();
                    setCasl.Set(PowerManagerConstants.PEAKSHIFTCASLCOMMAND, xmlInput);
                }
                // Everything ok
                return ItemDispositionCode.ItemDispositionCode_Success;
            }
            catch (Exception ex)
            {
                // A failure here does not undo the State.managedMode change that exec applied
                // before this method ran.
                State.logger.verbose("ERROR: " + ex.Message);
                return ItemDispositionCode.ItemDispositionCode_WMIError;
            }
        }

        /// <summary>
        ///Method that calls CASL's method for getting the Peak Shift.
        ///
        /// </summary>
        /// <returns>Returns the peak shift.</returns>
        private static string getPeakShiftSchedule()
        {
            // Returns the schedule exactly as CASL gives it, converted with ToString. IO and
            // access errors become string.Empty, which evaluateGetOperation reports as WMIError.
            // Other exceptions, including the NullReferenceException from ToString on a null
            // result, propagate to get's catch.
            try
            {
                //Quick call
                var getCasl = new CaslCommand();
                object GetvReturnValue;
                getCasl.Get(PowerManagerConstants.PEAKSHIFTCASLCOMMAND, out GetvReturnValue);

                return GetvReturnValue.ToString();
            }
            catch (IOException e)
            {
                State.logger.verbose("ERROR: " + e.Message);
                return string.Empty;
            }
            catch (UnauthorizedAccessException e)
            {
                State.logger.verbose("ERROR: " + e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        ///Method that calls CASL's method for getting the battery switch threshold.
        ///
        /// </summary>
        /// <returns>Returns the switch to AC power battery threshold.</returns>
        private static string getBatterySwitchThreshold()
        {
            try
            {
                //Quick call
                var getCasl = new CaslCommand();
                object GetvReturnValue;
                // Uses the same pattern as getPeakShiftSchedule, against the threshold command;
                // the value is returned as text without being parsed.
                getCasl.Get(PowerManagerConstants.THRESHOLDCASLCOMMAND, out GetvReturnValue);

                return GetvReturnValue.ToString();
            }
            catch (IOException e)
            {
                State.logger.verbose("ERROR: " + e.Message);
                return string.Empty;
            }
            catch (UnauthorizedAccessException e)
            {
                State.logger.verbose("ERROR: " + e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        ///Method that calls CASL's method for getting the SIAM parameter Peak Power.
        ///
        /// </summary>
        /// <returns>Returns the peak power json.</returns>
        private static string getPeakPower()
        {
            try
            {
                //Quick call
                var getCasl = new CaslCommand();
                object GetvReturnValue;
                // One CaslCommand and one out variable serve both reads. The schedule is
                // deserialized before the threshold is read, so malformed schedule XML throws
                // InvalidOperationException from XmlSerializer; that exception is not caught here
                // and fails the whole get.
                getCasl.Get(PowerManagerConstants.PEAKSHIFTCASLCOMMAND, out GetvReturnValue);

                var xmlPeakShiftValue = GetvReturnValue.ToString();
                GetPeakShiftTimesOutput peakShift = XmlHelper.DeserializeFromXmlString<GetPeakShiftTimesOutput>(xmlPeakShiftValue);

                getCasl.Get(PowerManagerConstants.THRESHOLDCASLCOMMAND, out GetvReturnValue);

                // The threshold text becomes ShiftToACPower unchanged. This is the same field
                // setPeakPower later reads with Convert.ToUInt32, so a get result can be sent back
                // through put.
                string returnedValue = GetvReturnValue.ToString();
                //CASL's MQL is just numbers

                return GetJsonFromXml(returnedValue, peakShift);
            }
            catch (IOException e)
            {
                State.logger.verbose("ERROR: " + e.Message);
                return string.Empty;
            }
            catch (UnauthorizedAccessException e)
            {
                State.logger.verbose("ERROR: " + e.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the JSON from SIAM's get XML got from Casl.
        /// </summary>
        /// <param name="threshold">Switch to AC power battery threshold, as Casl returns it.</param>
        /// <param name="peakShiftInstance">Deserialized Casl peak shift schedule.</param>
        /// <returns>Data in SIAM's Json.</returns>
        private static string GetJsonFromXml(string threshold, GetPeakShiftTimesOutput peakShiftInstance)
        {
            // Every day starts unset in a new PeakShiftTimeSpans, and the threshold text is copied
            // as-is.
            PeakPower peakPower = new PeakPower()
            {
                PeakShiftTimeSpans = new PeakShiftTimeSpans(),
                ShiftToACPower = threshold
            };

            // A day is copied only when CASL gave it a Start, and its Stop is copied alongside;
            // for example, if only Monday has a Start, only Monday is set in the JSON.
            if (peakShiftInstance.Output.Data.Sunday.Timespan.Start != null)
            {
                peakPower.PeakShiftTimeSpans.Sunday = new Day()
                {
                    StartTime = peakShiftInstance.Output.Data.Sunday.Timespan.Start,
                    StopTime = peakShiftInstance.Output.Data.Sunday.Timespan.Stop
                };
            }
            if (peakShiftInstance.Output.Data.Monday.Timespan.Start != null)
            {
                peakPower.PeakShiftTimeSpans.Monday = new Day()
                {
                    StartTime = peakShiftInstance.Output.Data.Monday.Timespan.Start,
                    StopTime = peakShiftInstance.Output.Data.Monday.Timespan.Stop
                };
            }
            if (peakShiftInstance.Output.Data.Tuesday.Timespan.Start != null)
            {
                peakPower.PeakShiftTimeSpans.Tuesday = new Day()
                {
                    StartTime = peakShiftInstance.Output.Data.Tuesday.Timespan.Start,
                    StopTime = peakShiftInstance.Output.Data.Tuesday.Timespan.Stop
                };
            }
            if (peakShiftInstance.Output.Data.Wednesday.Timespan.Start != null)
            {
                peakPower.PeakShiftTimeSpans.Wednesday = new Day()
                {
                    StartTime = peakShiftInstance.Output.Data.Wednesday.Timespan.Start,
                    StopTime = peakShiftInstance.Output.Data.Wednesday.Timespan.Stop
                };
            }
            if (peakShiftInstance.Output.Data.Thursday.Timespan.Start != null)
            {
                peakPower.PeakShiftTimeSpans.Thursday = new Day()
                {
                    StartTime = peakShiftInstance.Output.Data.Thursday.Timespan.Start,
                    StopTime = peakShiftInstance.Output.Data.Thursday.Timespan.Stop
                };
            }
            if (peakShiftInstance.Output.Data.Friday.Timespan.Start != null)
            {
                peakPower.PeakShiftTimeSpans.Friday = new Day()
                {
                    StartTime = peakShiftInstance.Output.Data.Friday.Timespan.Start,
                    StopTime = peakShiftInstance.Output.Data.Friday.Timespan.Stop
                };
            }
            if (peakShiftInstance.Output.Data.Saturday.Timespan.Start != null)
            {
                peakPower.PeakShiftTimeSpans.Saturday = new Day()
                {
                    StartTime = peakShiftInstance.Output.Data.Saturday.Timespan.Start,
                    StopTime = peakShiftInstance.Output.Data.Saturday.Timespan.Stop
                };
            }
            // JsonHelper serializes the result; GetXmlFromJson performs the reverse mapping for
            // put.
            return JsonHelper.WriteFromObject(peakPower);
        }
        /// <summary>
        /// Gets the XML from SIAM's setPeakPower Json.
        /// </summary>
        /// <param name="peakPowerValue">Json string containing PeakShifts.</param>
        /// <returns>Data in CASL's XML.</returns>
        private static string GetXmlFromJson(string peakPowerValue)
        {
            // The parsed JSON must contain PeakShiftTimeSpans, because each day below is read from
            // it.
            var peakPower = JsonHelper.ReadToObject(peakPowerValue);
            var peakShiftTimesInput = new SetPeakShiftTimesInput()
            {
                Input = new Input()
            };

            // Data is always created, so the XML has a data element even when no day is given.
            peakShiftTimesInput.Input.Data = new Data();

            // Only days present in the JSON are written, and Start and Stop are copied without
            // checks; for example, JSON with only Friday times yields Data with only Friday set.
            if (peakPower.PeakShiftTimeSpans.Sunday != null)
            {
                peakShiftTimesInput.Input.Data.Sunday = new Sunday()
                {
                    Timespan = new Timespan()
                    {
                        Start = peakPower.PeakShiftTimeSpans.Sunday.StartTime,
                        Stop = peakPower.PeakShiftTimeSpans.Sunday.StopTime
                    }
                };
            }
            if (peakPower.PeakShiftTimeSpans.Monday != null)
            {
                peakShiftTimesInput.Input.Data.Monday = new Monday()
                {
                    Timespan = new Timespan()
                    {
                        Start = peakPower.PeakShiftTimeSpans.Monday.StartTime,
                        Stop = peakPower.PeakShiftTimeSpans.Monday.StopTime
                    }
                };
            }
            if (peakPower.PeakShiftTimeSpans.Tuesday != null)
            {
                peakShiftTimesInput.Input.Data.Tuesday = new Tuesday()
                {
                    Timespan = new Timespan()
                    {
                        Start = peakPower.PeakShiftTimeSpans.Tuesday.StartTime,
                        Stop = peakPower.PeakShiftTimeSpans.Tuesday.StopTime
                    }
                };
            }
            if (peakPower.PeakShiftTimeSpans.Wednesday != null)
            {
                peakShiftTimesInput.Input.Data.Wednesday = new Wednesday()
                {
                    Timespan = new Timespan()
                    {
                        Start = peakPower.PeakShiftTimeSpans.Wednesday.StartTime,
                        Stop = peakPower.PeakShiftTimeSpans.Wednesday.StopTime
                    }
                };
            }
            if (peakPower.PeakShiftTimeSpans.Thursday != null)
            {
                peakShiftTimesInput.Input.Data.Thursday = new Thursday()
                {
                    Timespan = new Timespan()
                    {
                        Start = peakPower.PeakShiftTimeSpans.Thursday.StartTime,
                        Stop = peakPower.PeakShiftTimeSpans.Thursday.StopTime
                    }
                };
            }
            if (peakPower.PeakShiftTimeSpans.Friday != null)
            {
                peakShiftTimesInput.Input.Data.Friday = new Friday()
                {
                    Timespan = new Timespan()
                    {
                        Start = peakPower.PeakShiftTimeSpans.Friday.StartTime,
                        Stop = peakPower.PeakShiftTimeSpans.Friday.StopTime
                    }
                };
            }
            if (peakPower.PeakShiftTimeSpans.Saturday != null)
            {
                peakShiftTimesInput.Input.Data.Saturday = new Saturday()
                {
                    Timespan = new Timespan()
                    {
                        Start = peakPower.PeakShiftTimeSpans.Saturday.StartTime,
                        Stop = peakPower.PeakShiftTimeSpans.Saturday.StopTime
                    }
                };
            }
            // With namespace removal on, XmlHelper maps the empty prefix to its CASL namespace
            // string. This replaces the xsi and xsd declarations the serializer adds by default.
            return XmlHelper.SerializeToXmlString(peakShiftTimesInput, new System.Text.UTF8Encoding(), true);
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// RunInstaller lets installer tools run this class; it builds on the default WMI management
    /// installer for the provider's schema.
    /// </summary>
    [RunInstaller(true)]
    public class ProviderInstaller : DefaultManagementInstaller
    {
        /// <summary>
        /// Before committing, this copies the generated MOF file from the WMI folder to last.mof in
        /// the current directory, overwriting any earlier copy.
        /// </summary>
        protected override void OnCommitting(System.Collections.IDictionary savedState)
        {
            try
            {
                // Any failure of the copy is swallowed, so it cannot stop the install.
                File.Copy(@"C:\Windows\system32\wbem\PowerManagerProvider_v4.0.30319.mof", @"last.mof", true);
            }
            catch { }

            // The base commit runs after the copy attempt, whether or not the copy succeeded.
            base.OnCommitting(savedState);
        }
    }
}
