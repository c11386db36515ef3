/*
 * Flags returned by IDataHandler.HandleReceivedData saying what was done with the received data.
 */
namespace Galvavio.InterProductCommunication;

    public sealed record ReceivedDataResult
    {
        public bool DeviceIdStored { get; init; }
        public bool UtmReceivedButInvalid { get; init; }
        public bool TokenForwarded { get; init; }
    }
