// Stand-in for Plugin.Fingerprint, which no registry serves here. The sensor is a device: by
// default there is none; only a test's own call to SetSensor puts one in that accepts or refuses.
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; } = new Fingerprint();

        /// <summary>For tests: null removes the sensor, true / false sets how it answers.</summary>
        public static void SetSensor(bool? accepts) => ((Fingerprint)Current).Accepts = accepts;
    }

    internal class Fingerprint : IFingerprint
    {
        public bool? Accepts { get; set; }

        public Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false) =>
            Task.FromResult(Accepts == null ? FingerprintAvailability.NoSensor : FingerprintAvailability.Available);

        public Task<AuthenticationType> GetAuthenticationTypeAsync() =>
            Task.FromResult(Accepts == null ? AuthenticationType.None : AuthenticationType.Fingerprint);

        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default)
        {
            // This answers at once from the value set by SetSensor and shows no prompt. The real
            // plugin instead waits for the user at the sensor or its dialog.
            var status = cancellationToken.IsCancellationRequested ? FingerprintAuthenticationResultStatus.Canceled
                : Accepts == null ? FingerprintAuthenticationResultStatus.NotAvailable
                : Accepts.Value ? FingerprintAuthenticationResultStatus.Succeeded : FingerprintAuthenticationResultStatus.Failed;
            return Task.FromResult(new FingerprintAuthenticationResult { Status = status });
        }
    }
}

namespace Plugin.Fingerprint.Abstractions
{
    public interface IFingerprint
    {
        Task<FingerprintAvailability> GetAvailabilityAsync(bool allowAlternativeAuthentication = false);
        Task<AuthenticationType> GetAuthenticationTypeAsync();
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default);
    }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string reason) => Reason = reason;
        public string Reason { get; }
        public bool UseDialog { get; set; }
        public bool AllowAlternativeAuthentication { get; set; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;
        public FingerprintAuthenticationResultStatus Status { get; set; }
    }

    public enum FingerprintAvailability { Available, NoSensor, NoFingerprint, NoPermission, NoImplementation, Unknown, Denied }

    public enum AuthenticationType { None, Fingerprint, Face }

    public enum FingerprintAuthenticationResultStatus { Unknown, Succeeded, FallbackRequested, Failed, Canceled, TooManyAttempts, UnknownError, NotAvailable, Denied }
}
