/*
 * Wraps one deserialized bridge envelope so the bridge's MessageReceived event can hand it to
 * subscribers.
 */
using MeldeTro.Shared.Messages;

namespace MeldeTro.WebView;

internal sealed class BridgeMessageReceivedEventArgs : EventArgs
{
    public BridgeMessageReceivedEventArgs(BridgeMessageEnvelope envelope)
    {
        Envelope = envelope;
    }

    public BridgeMessageEnvelope Envelope { get; }
}
