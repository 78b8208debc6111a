/*
 * Wraps each intercepted call so it is logged as a block: context properties are set from the
 * target assembly's version, a fresh correlation GUID and any session token found among the
 * arguments, then the signature with argument values is logged before the target runs. After the
 * call the return value is logged and the context properties are removed. A thrown exception is
 * logged at a level chosen by GetLogLevel and replaced by an exception of the same type where
 * possible, carrying only a generic "Internal Server Error" message.
 */
using System;
using System.Text;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.InteropServices;
using Castle.DynamicProxy;
using Autodesk.Dorvanex.Logging;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.SessionToken;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Model;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.ModelAccess;
using Autodesk.Revit.RS.Common.ClientServer.DataContract.Authorization;

namespace Autodesk.Revit.RS.Common.ClientServer.Helper.Logging
{
    /// <summary>
    /// Castle DynamicProxy calls Intercept in place of each proxied method. invocation.Proceed is
    /// what runs the real target.
    /// </summary>
    public class MethodLoggingInterceptor : IInterceptor 
    {
        /// <summary>
        /// One logger shared by all instances. Context properties are added to it and removed from
        /// it on each call.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private const string ContextProperty_ModelGuid = "ModelGUID";
        private const string ContextProperty_OperationGuid = "OperationGUID";
        private const string ContextProperty_ClientMachine = "ClientMachine";
        private const string ContextProperty_Username = "Username";
        private const string ContextProperty_SSOId = "SSOId";
        private const string ContextProperty_Version = "Version";
        private const string ContextProperty_ProductInformation = "ProductInformation";
        private const string _internalSvrErrMsg = "Internal Server Error";
        /// <summary>
        /// Picks which Log method records the exception caught around invocation.Proceed.
        /// </summary>
        private enum LogLevel
        {
            LOG_INFO,
            LOG_WARN,
            LOG_ERROR,
        }

        public MethodLoggingInterceptor()
        {

        }
        public void Intercept(IInvocation invocation)
        {
            //Add version stack context property during logging. Will become part of the logged message.
            Assembly targetAssembly = Assembly.GetAssembly(invocation.TargetType);
            // Prefers the file version attribute and falls back to the assembly name's version
            // when the attribute is absent.
            object[] versionInfo = targetAssembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true);
            string version = null;
            if (versionInfo != null && versionInfo.Length > 0) version = ((AssemblyFileVersionAttribute)versionInfo[0]).Version;
            else version = targetAssembly.GetName().Version.ToString();
            Log.AddContextProperty(ContextProperty_Version, version);

            // A new GUID is generated for each intercepted call, so log lines from one call can be
            // grouped.
            Log.AddContextProperty("correlation_id", Guid.NewGuid());

            // Uses the runtime type of the invocation target rather than the interface, and is
            // logged as the BlockStart/BlockEnd marker.
            string parentMethod = String.Format("{0}.{1}", invocation.InvocationTarget.GetType().Name,
                invocation.Method.Name);

            MethodInfo mi = invocation.Method;
            StringBuilder details = new StringBuilder("Details: ");
            // For example, Model Get(ServiceModelSessionToken token, int n) called with n = 5
            // builds "Details: Model Get (token = <token.ToString()>,n = 5)". The closing
            // parenthesis is appended at logging time, and void methods show "Void".
            details.AppendFormat("{0} {1} (", mi.ReturnParameter.ParameterType.Name, invocation.Method.Name);
            object[] arguments = invocation.Arguments;
            ParameterInfo[] parameterInfos = null;

            //Now dump argument info with values
            if (arguments != null && arguments.Length > 0)
            {
                // Parameter metadata is fetched only when arguments exist. That makes
                // parameterInfos the signal further down that arguments were examined.
                parameterInfos = mi.GetParameters();
                object sessionToken = null;
                //Print parameter info with respective values
                for (int i = 0; i < parameterInfos.Length; i++)
                {
                    //this is a precaution to avoid index out of bound 
                    if (i < arguments.Length)
                    {
                        details.AppendFormat("{0} = {1}{2}", parameterInfos[i].Name,
                            ((arguments[i] != null) ? arguments[i].ToString() : "null"),
                            ((i != parameterInfos.Length - 1) ? "," : string.Empty));
                    }
                    else
                    {
                        details.AppendFormat("{0} = {1}{2}", parameterInfos[i].Name, "undefined value",
                            ((i != parameterInfos.Length - 1) ? "," : string.Empty));
                    }
                    object argument = arguments[i];
                    // If several arguments are session tokens, the last one found overwrites the
                    // earlier ones and is the one logged.
                    if (argument is ModelSessionTokenRequestMessage || argument is ServiceModelSessionToken ||
                        argument is ServiceSessionToken || argument is IServiceSessionToken)
                    {
                        sessionToken = argument;
                    }
                }

                if (sessionToken != null)
                {
                    // Cases are tested in order, so a concrete token class that also implements
                    // IServiceSessionToken is handled by its own case. ServiceSessionToken and
                    // IServiceSessionToken carry no model identity, so ModelGUID is left unset for
                    // them.
                    switch (sessionToken)
                    {
                        case ModelSessionTokenRequestMessage modelSessionTokenRequestMessage:
                        {
                            // The request message wraps a ServiceModelSessionToken, so the same
                            // four properties are read from its inner token.
                            ServiceModelSessionToken tokenRequest = modelSessionTokenRequestMessage.SessionToken;
                            Log.AddContextProperty(ContextProperty_ModelGuid, tokenRequest.ModelIdentity.IdentityGUID.GUID);
                            Log.AddContextProperty(ContextProperty_OperationGuid, tokenRequest.OperationGUID);
                            Log.AddContextProperty(ContextProperty_SSOId, tokenRequest.SSO_UserName);
                            Log.AddContextProperty(ContextProperty_ProductInformation, tokenRequest.ProductInformation);
                            break;
                        }
                        case ServiceModelSessionToken serviceModelSessionToken:
                        {
                            Log.AddContextProperty(ContextProperty_ModelGuid, serviceModelSessionToken.ModelIdentity.IdentityGUID.GUID);
                            Log.AddContextProperty(ContextProperty_OperationGuid, serviceModelSessionToken.OperationGUID);
                            Log.AddContextProperty(ContextProperty_SSOId, serviceModelSessionToken.SSO_UserName);
                            Log.AddContextProperty(ContextProperty_ProductInformation, serviceModelSessionToken.ProductInformation);
                            break;
                        }
                        case ServiceSessionToken serviceSessionToken:
                        {
                            Log.AddContextProperty(ContextProperty_OperationGuid, serviceSessionToken.OperationGUID);
                            Log.AddContextProperty(ContextProperty_SSOId, serviceSessionToken.SSO_UserName);
                            Log.AddContextProperty(ContextProperty_ProductInformation, serviceSessionToken.ProductInformation);
                            break;
                        }
                        case IServiceSessionToken st:
                        {
                            Log.AddContextProperty(ContextProperty_OperationGuid, st.SessionToken.OperationGUID);
                            Log.AddContextProperty(ContextProperty_SSOId, st.SessionToken.SSO_UserName);
                            Log.AddContextProperty(ContextProperty_ProductInformation, st.SessionToken.ProductInformation);
                            break;
                        }
                    }
                }
            }

            // Logged before the arguments so every call opens with a BlockStart line naming
            // Type.Method.
            Log.Info("BlockStart: " + parentMethod);
            //If the target method needs less than the actual number of call arguments, log this.
            if (parameterInfos != null && parameterInfos.Length < arguments.Length)
                Log.InfoFormat("{0} get {1} arguments while it only need {2}!",
                    invocation.Method.Name,
                    arguments.Length, parameterInfos.Length);
            Log.Info(details.Append(')').ToString());
            try
            {
                //Invoke the target method.
                invocation.Proceed();
            }
            catch (Exception e)
            {
                // Model, access and authorization faults are logged as warnings. Corruption faults
                // and every other exception are logged as errors.
                switch (GetLogLevel(e))
                {
                    case LogLevel.LOG_INFO:
                        Log.Info(e);
                        break;
                    case LogLevel.LOG_WARN:
                        Log.Warn(e);
                        break;
                    default:
                        Log.Error(e);
                        break;
                }
                // The original exception is only logged. Callers receive a new exception built by
                // InternalServerErrorException, so internal details do not travel back.
                throw InternalServerErrorException(e);
            }
            finally
            {
                // Runs whether or not the target threw, so each BlockStart gets a matching
                // BlockEnd and the context properties are cleared on both paths.
                if (mi.ReturnParameter.ParameterType != typeof(void))
                    Log.InfoFormat("ReturnType = {0} ReturnValue = {1}", 
                        mi.ReturnParameter.ParameterType.Name,
                        invocation.ReturnValue != null ? invocation.ReturnValue.ToString() : "null");
                Log.Info("BlockEnd: " + parentMethod);

                Log.RemoveContextProperty(ContextProperty_ModelGuid);
                Log.RemoveContextProperty(ContextProperty_OperationGuid);
                Log.RemoveContextProperty(ContextProperty_ClientMachine);
                Log.RemoveContextProperty(ContextProperty_Username);
                Log.RemoveContextProperty(ContextProperty_SSOId);
                Log.RemoveContextProperty(ContextProperty_Version);
                Log.RemoveContextProperty(ContextProperty_ProductInformation);
            }
        }
        /// <summary>
        /// Tries three ways, in order, to build an exception of the caught type carrying only the
        /// generic message. First it tries (detail, message) for generic faults, using a new detail
        /// object from the detail type's parameterless constructor. Then it tries a (string)
        /// constructor, then a parameterless one. If none applies, a plain Exception with the
        /// generic message is returned. For example, InvalidOperationException has no generic
        /// arguments, so step 0 does nothing and step 1 uses its (string) constructor.
        /// </summary>
        Exception InternalServerErrorException(Exception ex)
        {
            var constructorCreated = false;
            ConstructorInfo exceptionConstructorInfo = null;
            var ret = new Exception(_internalSvrErrMsg);
            var exceptionType = ex.GetType();
            // The loop stops at the first step that builds an exception, so the more specific
            // constructors win.
            for(var i=0; i<=2; i++)
            {
                switch(i)
                {
                    case 0:
                        // Generic FaultException
                        // We need to check this first because when exception type is still a generic type, calling ConstructorInfo functions with that type will cause an exception.
                        Type faultArgumentType = null;
                        try
                        {
                            // Non-generic types return an empty array here, so indexing throws
                            // IndexOutOfRangeException. It is swallowed and leaves
                            // faultArgumentType null.
                            faultArgumentType = exceptionType.GetGenericArguments()[0];
                        }
                        catch (IndexOutOfRangeException)
                        {
                        }
                        if (faultArgumentType != null)
                        {
                            // For FaultException<ModelMissingFault> this looks for a
                            // (ModelMissingFault, string) constructor.
                            exceptionConstructorInfo = exceptionType.GetConstructor(new Type[] {faultArgumentType, typeof(string)});
                            if (exceptionConstructorInfo != null)
                            {
                                // The fault detail must be creatable without arguments. Otherwise
                                // step 0 fails and step 1 is tried on the same exception type.
                                var faultConstructorInfo = faultArgumentType.GetConstructor(new Type[]{});
                                if (faultConstructorInfo != null)
                                {
                                    var fault = faultConstructorInfo.Invoke(new object[]{});
                                    // The new fault detail is empty, so none of the original
                                    // fault's data is passed on.
                                    ret = (Exception)exceptionConstructorInfo.Invoke(new object[] { fault, _internalSvrErrMsg });
                                    constructorCreated = true;
                                }
                            }
                        }
                        break;
                    case 1:
                        // Exception type with (string) constructor
                        exceptionConstructorInfo = exceptionType.GetConstructor(new Type[] { typeof(string) });
                        if (exceptionConstructorInfo != null)
                        {
                            ret = (Exception)exceptionConstructorInfo.Invoke(new object[] { _internalSvrErrMsg });
                            constructorCreated = true;
                        }
                        break;
                    case 2:
                        // most generic Exception type  
                        exceptionConstructorInfo = exceptionType.GetConstructor(new Type[] { });
                        if (exceptionConstructorInfo != null)
                        {
                            ret = (Exception)exceptionConstructorInfo.Invoke(new object[] { });
                            constructorCreated = true;
                        }
                        break;
                }
                
                if (constructorCreated) break;
            }
                
            return ret;
        }
        /// <summary>
        /// Pattern cases match the exception's runtime type, including FaultException subclasses
        /// for the listed detail types. Anything not listed, non-fault exceptions included, falls
        /// to the default case.
        /// </summary>
        LogLevel GetLogLevel(object faultObj)
        {
                switch (faultObj)
                {
                    // These faults describe expected outcomes of model access, locking, tokens or
                    // authorization, and are logged as warnings.
                    case FaultException<ModelMissingFault> _:
                    case FaultException<ModelAlreadyExistsFault> _:
                    case FaultException<ModelHasNewVersionFault> _:
                    case FaultException<ModelIncompatibleRollbackFault> _:
                    case FaultException<ModelIncompatibleRelinquishFault> _:
                    case FaultException<ModelIncompatibleSTCWithoutSaveFault> _:
                    case FaultException<ModelAccessContentionFault> _:
                    case FaultException<ModelAccessDeniedFault> _:
                    case FaultException<PermissionsKeepOwnershipFailedFault> _:
                    case FaultException<ModelDataAccessTokenExpiredFault> _:
                    case FaultException<ModelDataAccessTokenInvalidFault> _:
                    case FaultException<UnauthorizedResourceFault> _:
                    case FaultException<UnauthenticatedUserFault> _:
                        return LogLevel.LOG_WARN;
                    // Corruption faults are listed apart but get the same error level as the
                    // default case.
                    case FaultException<ModelCorruptedFault> _:
                    case FaultException<PermissionSourceCorruptionFault> _:
                        return LogLevel.LOG_ERROR;
                    default:
                        return LogLevel.LOG_ERROR;
                }
        }

     }
}
