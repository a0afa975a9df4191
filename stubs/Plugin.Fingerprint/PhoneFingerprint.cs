// Stands in for Plugin.Fingerprint (not served here): the phone's fingerprint sensor. Whether it
// is available is set by the phone; a request waits, pending, until the phone answers ok or fail.
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public class PhoneFingerprint : IFingerprint
    {
        readonly object gate = new object();
        AuthenticationRequestConfiguration pending;
        TaskCompletionSource<FingerprintAuthenticationResult> answer;

        internal PhoneFingerprint()
        {
        }

        /// <summary>
        /// Whether the phone has a sensor with a finger enrolled.
        /// </summary>
        public bool IsAvailable { get; set; }

        /// <summary>
        /// The request waiting for the user's finger (its title and reason), or null.
        /// </summary>
        public AuthenticationRequestConfiguration Pending
        {
            get { lock (gate) return pending; }
        }

        /// <summary>
        /// Answers the waiting request: true for a recognised finger, false for a failed one.
        /// False when no request waits.
        /// </summary>
        public bool Answer(bool ok)
        {
            TaskCompletionSource<FingerprintAuthenticationResult> waiting;
            lock (gate)
            {
                waiting = answer;
                pending = null;
                answer = null;
            }
            if (waiting == null)
                return false;

            waiting.TrySetResult(new FingerprintAuthenticationResult(ok));
            return true;
        }

        public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false)
        {
            return Task.FromResult(IsAvailable);
        }

        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default)
        {
            if (!IsAvailable)
                return Task.FromResult(new FingerprintAuthenticationResult(false));

            var waiting = new TaskCompletionSource<FingerprintAuthenticationResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            TaskCompletionSource<FingerprintAuthenticationResult> replaced;
            lock (gate)
            {
                replaced = answer;
                pending = authRequestConfig;
                answer = waiting;
            }

            // A new request takes the sensor from the one before, which ends unrecognised.
            replaced?.TrySetResult(new FingerprintAuthenticationResult(false));

            cancellationToken.Register(() =>
            {
                lock (gate)
                {
                    if (answer != waiting)
                        return;
                    pending = null;
                    answer = null;
                }
                waiting.TrySetResult(new FingerprintAuthenticationResult(false));
            });
            return waiting.Task;
        }
    }
}
