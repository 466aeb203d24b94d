/*
 * Adds enterprise firmware behaviour to a simulated tracker: status histograms, the CatM1 status
 * stack, and an encrypted console. The constructor derives two session keys from a fresh P-256 key
 * of its own and the phone's key. It registers two characteristics, chains the existing write
 * handler, and takes over read handling. Writes queue histogram entries or send notifications.
 * Reads of the status characteristic dequeue one histogram entry each, so a client must write the
 * status request first and then read repeatedly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using AndroidStub;
using DalroTec;
using Jallarel;
using SdkExample;

namespace TrackAndMonitor.Tests.Sdk
{
    /// <summary>
    /// The enterprise side of a simulated tracker's firmware: histograms listed one bucket per read
    /// of the status characteristic, the CatM1 status stack answering from the tracker's status
    /// values, and console commands on the auth command characteristic under ECDH session keys
    /// shared with the phone whose public key it holds.
    /// </summary>
    public class SimulatedEnterprise
    {
        private readonly SimulatedTracker _tracker;
        private readonly ILXTrackerConstants _c;
        /// <summary>
        /// A new key for each instance, so the public key read from the auth characteristic differs
        /// every time.
        /// </summary>
        private readonly ECDiffieHellman _key = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
        private readonly byte[] _encryptKey;
        private readonly byte[] _signKey;
        private readonly Queue<byte[]> _listed = new Queue<byte[]>();

        public SimulatedEnterprise(SimulatedTracker tracker, ILXTrackerConstants c, byte[] phonePrivateKey)
        {
            _tracker = tracker;
            _c = c;
            // Only the phone's private scalar is supplied, and the phone's public key is then
            // taken from this object.
            using var phone = ECDiffieHellman.Create(new ECParameters { Curve = ECCurve.NamedCurves.nistP256, D = phonePrivateKey });
            // SHA-256 over the shared secret followed by byte 1 gives the AES key. Byte 2 in the
            // next line gives the HMAC key. The phone must derive both the same way for commands
            // to be accepted.
            _encryptKey = _key.DeriveKeyFromHash(phone.PublicKey, HashAlgorithmName.SHA256, null, new byte[] { 1 });
            _signKey = _key.DeriveKeyFromHash(phone.PublicKey, HashAlgorithmName.SHA256, null, new byte[] { 2 });
            tracker.Device.Characteristic(c.ELTERA_LOT_UUID_LX_0, c.AUTH_COMMAND_CBC, notify: true)
                .Characteristic(c.ELTERA_LOT_UUID_LX_0, c.CATM1_STATUS_STACK_CBC, notify: true);
            // The earlier write handler runs first, so the tracker's own write handling is kept.
            var written = tracker.Device.OnWrite;
            tracker.Device.OnWrite = (characteristic, value) =>
            {
                written(characteristic, value);
                Written(characteristic, value);
            };
            tracker.Device.OnRead = Read;
        }

        /// <summary>Histograms by status type: count, minimum and maximum of each bucket.</summary>
        public Dictionary<StatusType, (int Count, short Minimum, short Maximum)[]> Histograms { get; } = new Dictionary<StatusType, (int, short, short)[]>();

        /// <summary>What the tracker's console prints for a command.</summary>
        public Func<string, string> Console { get; set; } = command => $"unknown command {command}";

        private void Written(string characteristic, byte[] value)
        {
            // The first byte selects the status type on every characteristic, and it is echoed in
            // each reply.
            var type = (StatusType)value[0];
            if (Is(characteristic, _c.STATUS_CBC) && Histograms.TryGetValue(type, out var buckets))
            {
                // Each bucket is queued as [type, ListElementPending, index, count (4 bytes),
                // minimum (2), maximum (2)], with integers in BitConverter byte order.
                foreach (var (bucket, i) in buckets.Select((b, i) => (b, i)))
                {
                    _listed.Enqueue(new[] { value[0], (byte)StatusResult.ListElementPending, (byte)i }.Concat(BitConverter.GetBytes(bucket.Count))
                        .Concat(BitConverter.GetBytes(bucket.Minimum)).Concat(BitConverter.GetBytes(bucket.Maximum)).ToArray());
                }
                // Ends the list. Two buckets therefore give three reads: two pending entries, then
                // [type, Success].
                _listed.Enqueue(new[] { value[0], (byte)StatusResult.Success });
            }
            else if (Is(characteristic, _c.CATM1_STATUS_STACK_CBC))
            {
                // Replies with the type, Success, and the tracker's stored status bytes for that
                // type.
                _tracker.Device.Notify(characteristic, new[] { value[0], (byte)StatusResult.Success }.Concat(_tracker.Status[type]).ToArray());
            }
            else if (Is(characteristic, _c.AUTH_COMMAND_CBC))
            {
                // The last 16 bytes are a truncated HMAC-SHA256 of the ciphertext under the sign
                // key. A command with a wrong tag gets no reply at all.
                var cipher = value[..^16];
                if (!HMACSHA256.HashData(_signKey, cipher).Take(16).SequenceEqual(value[^16..]))
                {
                    return;
                }
                using var aes = Aes.Create();
                aes.Key = _encryptKey;
                // ECB without padding, so the ciphertext length must be a multiple of 16.
                var command = aes.DecryptEcb(cipher, PaddingMode.None);
                // The first two command bytes are echoed. The rest is read as UTF-8 with trailing
                // NUL padding removed, and the console's answer follows the echoed bytes.
                var output = command.Take(2).Concat(Encoding.UTF8.GetBytes(Console(Encoding.UTF8.GetString(command, 2, command.Length - 2).TrimEnd('\0')))).ToList();
                // Zero-pads to a block boundary. For example, 2 + 19 = 21 bytes gets 11 zeros,
                // making 32. The outer % 16 adds nothing when the length is already a multiple of
                // 16.
                output.AddRange(new byte[(16 - output.Count % 16) % 16]);
                // The reply is encrypted only, with no HMAC tag.
                _tracker.Device.Notify(characteristic, aes.EncryptEcb(output.ToArray(), PaddingMode.None));
            }
        }

        /// <summary>Reading the auth command characteristic gives the tracker's public key; status reads go down a pending list.</summary>
        private void Read(string characteristic)
        {
            if (Is(characteristic, _c.AUTH_COMMAND_CBC))
            {
                // The uncompressed public point, X followed by Y: 64 bytes for P-256.
                var point = _key.ExportParameters(false).Q;
                _tracker.Device.SetValue(characteristic, point.X.Concat(point.Y).ToArray());
            }
            else if (Is(characteristic, _c.STATUS_CBC) && _listed.Count > 0)
            {
                // Once the queue is empty, reads leave the last value in place.
                _tracker.Device.SetValue(characteristic, _listed.Dequeue());
            }
        }

        private static bool Is(string uuid, string other) => Guid.Parse(uuid) == Guid.Parse(other);
    }
}
