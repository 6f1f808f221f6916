/*
 * Looks up four remote services by name in the object register at the given endpoint and wraps
 * each in its client stub. All four are resolved once, in the constructor, and exposed as public
 * fields; nothing is looked up later.
 */
using armi4net;
using proarmiapi.Api;

namespace com.bravoza.pro.api.impl
{
    class ServiceHolder
    {
        public ServiceHolder(ICore armiCore, string endpoint)
        {
            IObjectRegister remoteArmiRegister = armiCore.getRemoteObjectRegister(endpoint);
            authenticationService = getAuthenticationService(remoteArmiRegister);
            messagingService = getMessagingService(remoteArmiRegister);
            sessionManagerService = getSessionManagerService(remoteArmiRegister);
            storageService = getStorageService(remoteArmiRegister);
        }

        private ISessionManagerService getSessionManagerService(IObjectRegister remoteArmiRegister)
        {
            return new SessionManagerServiceStub(getRemoteObject(remoteArmiRegister, "API-SessionManagerService-1.0"));
        }

        private IMessagingService getMessagingService(IObjectRegister remoteArmiRegister)
        {
            return new MessagingServiceStub(getRemoteObject(remoteArmiRegister, "API-MessagingService-1.0"));
        }

        private IAuthenticationService getAuthenticationService(IObjectRegister remoteArmiRegister)
        {
            return new AuthenticationServiceStub(getRemoteObject(remoteArmiRegister, "API-AuthenticationService-1.0"));
        }

        private IStorageService getStorageService(IObjectRegister remoteArmiRegister)
        {
            return new StorageServiceStub(getRemoteObject(remoteArmiRegister, "API-StorageService-1.0"));
        }

        /// <summary>
        /// Each service is found by its registered name string, which must match the name the
        /// remote side registered.
        /// </summary>
        private IRemoteObject getRemoteObject(IObjectRegister remoteArmiRegister, string remoteObjectName)
        {
            return remoteArmiRegister.lookupRemoteObject(remoteObjectName);
        }

        public IAuthenticationService authenticationService;
        public IMessagingService messagingService;
        public ISessionManagerService sessionManagerService;
        public IStorageService storageService;
    }
}
