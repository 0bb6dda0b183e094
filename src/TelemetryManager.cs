/*
 * Batches telemetry records and posts each batch as one JSON packet to the collector URI from
 * settings, then reports the outcome through the events object. SendRecord either adds to a locked
 * list or, in one-packet mode, uploads the single record at once. In batched mode a timer calls
 * Flush every five seconds, and callers may also call Flush directly. Flush swaps the list for an
 * empty one under the lock and uploads outside it, so new records keep queuing while a request is
 * in flight. Upload wraps the settings' identifiers with the records, adds Basic credentials when
 * they are configured, and reports success or a drop with the record count.
 */
namespace Microsoft.Applications.Telemetry
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Threading;
    using Microsoft.Applications.Telemetry.DataModels;
    using Microsoft.Applications.Telemetry.Events;
    using Microsoft.Applications.Telemetry.External;
    using Microsoft.Applications.Telemetry.Settings;

    /// <summary>Queues records and uploads them as JSON packets over HTTP.</summary>
    internal sealed class TelemetryManager : ITelemetryManager
    {
        private static readonly TimeSpan UploadInterval = TimeSpan.FromSeconds(5);
        private static readonly HttpClient Client = new();
        /// <summary>
        /// Web defaults write camelCase names such as "records" and "tenantToken", which the tests
        /// read back; the enum converter writes enum values as their names instead of numbers.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web) { Converters = { new JsonStringEnumConverter() } };
        private readonly TelemetryManagerSettings settings;
        private readonly TelemetryManagerEvents events;
        private readonly bool onePacketMode;
        private readonly object sync = new();
        private readonly Timer timer;
        /// <summary>
        /// Not readonly, because Flush replaces the list rather than clearing it.
        /// </summary>
        private List<Record> queue = new();

        /// <summary>Makes a manager; in one-packet mode each record is sent at once and there is no timer.</summary>
        public TelemetryManager(TelemetryManagerSettings settings, TelemetryManagerEvents events, bool onePacketMode = false)
        {
            this.settings = settings;
            this.events = events;
            this.onePacketMode = onePacketMode;
            // The first tick comes after five seconds and then every five seconds. The callback
            // runs on a thread-pool thread, so it can overlap a direct Flush; the swap under the
            // lock still puts each record into exactly one batch.
            this.timer = onePacketMode ? null : new Timer(_ => this.Flush(), null, UploadInterval, UploadInterval);
        }

        /// <summary>Queues a record, or sends it at once in one-packet mode.</summary>
        public void SendRecord(Record record)
        {
            if (this.onePacketMode)
            {
                // The upload runs synchronously on the caller's thread, and the queue and lock are
                // not touched.
                this.Upload(new List<Record> { record });
                return;
            }

            lock (this.sync)
            {
                this.queue.Add(record);
            }
        }

        /// <summary>Sends records.</summary>
        public void SendRecords(IEnumerable<Record> records)
        {
            foreach (var record in records)
            {
                // In one-packet mode this makes one HTTP request per record, not one for the whole
                // sequence.
                this.SendRecord(record);
            }
        }

        /// <summary>Uploads the queue now.</summary>
        public void Flush()
        {
            List<Record> records;
            // Taking the whole list and leaving a fresh one keeps the lock short: the slow
            // serialization and request happen after it is released.
            lock (this.sync)
            {
                (records, this.queue) = (this.queue, new List<Record>());
            }

            this.Upload(records);
        }

        /// <summary>Stops the timer.</summary>
        public void Dispose() => this.timer?.Dispose();

        private void Upload(List<Record> records)
        {
            // An empty batch sends no request and raises no event, so timer ticks with nothing
            // queued go unreported.
            if (records.Count == 0)
            {
                return;
            }

            var sent = false;
            try
            {
                var packet = JsonSerializer.Serialize(new { this.settings.Identifiers, Records = records }, JsonOptions);
                using var request = new HttpRequestMessage(HttpMethod.Post, this.settings.CollectorUri) { Content = new StringContent(packet, Encoding.UTF8, "application/json") };
                var credentials = this.settings.AuthenticationSettings;
                if (credentials != null)
                {
                    // Basic credentials are the UTF-8 bytes of "name:key", Base64-encoded into the
                    // header value.
                    var pair = Encoding.UTF8.GetBytes(credentials.TenantName + ":" + credentials.TenantKey);
                    request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(pair));
                }

                using var response = Client.Send(request);
                // A non-2xx answer throws nothing but still counts as not sent.
                sent = response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                // The caller never sees the failure; the records are reported dropped.
            }

            // Reached after success, a failure status or any exception, so every non-empty batch
            // is reported exactly once with its size.
            this.events.OnUploaded(sent, records.Count);
        }
    }
}
