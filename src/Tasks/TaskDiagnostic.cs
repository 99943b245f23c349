/*
 * Reports the health of detection units and their detectors on a message broker queue. When
 * enabled, ExecuteAsync connects the broker, calls GetDevices, starts the base timer with
 * config.Timer and then a second timer that runs ReadStreams. On each base timer tick,
 * OnTimerElapsed pings every cached unit and turns each ping result into an Active or Inactive
 * status for that unit. Each ReadStreams tick opens a TCP stream to any unit address that is
 * neither connected nor being connected. Lines read from that stream are parsed into per-detector
 * statuses, which are sent and stored in a dictionary taken from the resolver. The two address
 * lists are shared between timer and socket callback threads and are only touched under locker.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions;
using Braroro.Elvovia.TC.Libs.Abstractions.Extensions;
using Braroro.Elvovia.TC.Libs.Abstractions.Logging;
using Braroro.Elvovia.TC.Libs.Abstractions.Util;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.Messaging;
using Braroro.Elvovia.TC.Libs.StatusMap;
using Braroro.Elvovia.TC.Omnia.Adapters.Utils;
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Config;
using ITimer = Braroro.Elvovia.TC.Libs.Abstractions.Util.ITimer;

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Tasks
{
    /// <summary>
    /// Gets Detection Units statuses.
    /// </summary>
    /// <seealso cref="Braroro.Elvovia.TC.Omnia.MVDSAdapter.Tasks.TaskBase" />
    public class TaskDiagnostic : TaskBase
    {
        #region Private Fields

        private readonly IMessageBroker messageBroker;
        private readonly ITaskDiagnosticConfig config;
        private readonly IDependencyResolver dependencyResolver;
        /// <summary>
        /// Set only by InitializeTimers, so it stays null until ExecuteAsync has run with the task
        /// enabled.
        /// </summary>
        protected ITimer timerForConnectingToDevices;
        /// <summary>
        /// Guards connectedIPs and tryingToConnectIPs, which are changed from both timer threads
        /// and socket callbacks.
        /// </summary>
        private object locker = new object();

        /// <summary>
        /// Addresses whose socket connected and has not yet been closed; each close path removes
        /// the address again, so the next ReadStreams tick reconnects it.
        /// </summary>
        private List<string> connectedIPs = new List<string>();
        /// <summary>
        /// Addresses with a BeginConnect still pending; the connect callback removes them whether
        /// the connect succeeds or fails.
        /// </summary>
        private List<string> tryingToConnectIPs = new List<string>();

        #endregion

        public TaskDiagnostic(IMessageBroker messageBroker, IStatusMap statusMap, ITaskDiagnosticConfig config, IDependencyResolver dependencyResolver) : base(statusMap)
        {
            this.messageBroker = messageBroker ?? throw new ArgumentNullException(nameof(messageBroker));
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            this.dependencyResolver = dependencyResolver ?? throw new ArgumentNullException(nameof(dependencyResolver));
        }

        protected override void OnTimerElapsed(object state)
        {
            try
            {
                Logger.Info("Work has been started...");

                // With no cached units nothing is pinged and "Work done." is not logged.
                if (detectionunitsCache.Count == 0)
                {
                    return;
                }

                // The pings run on a separate task, so this method returns and logs "Work done."
                // as soon as they are started, before any result arrives.
                Task.Factory.StartNew(() =>
                {
                    var i = 1;
                    var m = detectionunitsCache.Count;

                    foreach (var du in detectionunitsCache)
                    {
                        Logger.Info($"[{i}/{m}] Getting diagnostic info of detection unit {du.Uid}");

                        var ipAddress = du.Parameters.FirstOrDefault(p => p.Key == "IP_ADDRESS" && p.Value != null).Value.ToString();
                        var pinger = new Pinger(IPAddress.Parse(ipAddress), du);

                        // The handler is attached before SendAsync so the result event cannot fire
                        // before anyone listens.
                        pinger.StatusRetrieved += DetectionUnitStatusRetrieved;
                        pinger.SendAsync();

                        i++;
                    }
                });

                Logger.Info("Work done.");
            }
            catch (Exception ex)
            {
                Logger.Error($"Error while accomplishing the task: {ex.Message}");
                Logger.Debug($"Details: {ex.StackTrace}");
            }
        }

        /// <summary>
        /// The base timer and the stream timer are started only after the broker is connected and
        /// GetDevices has run. A failure anywhere is logged and the method still returns a
        /// completed task.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken cancellationToken)
        {
            if (!config.Enabled)
            {
                return Task.CompletedTask;
            }

            try
            {
                SetupMessageBroker();
                GetDevices();

                if (messageBroker != null)
                {
                    messageBroker.Name = GetType().Name;
                }

                StartTimer(config.Timer);
                InitializeTimers();
            }
            catch (Exception ex)
            {
                Logger.Error($"{ex.Message}");
            }

            return Task.CompletedTask;
        }

        protected void SetupMessageBroker()
        {
            messageBroker.Connect();
        }

        private void DetectionUnitStatusRetrieved(PingerStatus pingStatus, Asset detectionUnit)
        {
            // Only PingerStatus.Success maps to Active; every other ping result reports the unit
            // as Inactive.
            var type = pingStatus == PingerStatus.Success ? WellKnownDetectionUnitStatusType.Active : WellKnownDetectionUnitStatusType.Inactive;
            SendDiagnosticStatus(type, detectionUnit);
        }

        private void SendDiagnosticStatus(WellKnownDetectionUnitStatusType status, Asset du)
        {
            Logger.Info($"Sending diagnostic status {status} to asset {du.Uid}");

            // The collection holds one status, and the unit's Uid ties it to the asset.
            var diagnosticStatuses = new DiagnosticStatusCollection
            {
                Items = new List<DiagnosticStatus>()
            };

            var diagnosticStatus = new DiagnosticStatus
            {
                AssociatedAsset = du.Uid,
                StatusTime = Clock.Now,
                LastUpdateTime = Clock.Now,
                Parameters = new List<Parameter>
                {
                        new Parameter
                        {
                            // The key is the enum's numeric value as a string, and the value is
                            // the status enum cast to int.
                            Key = ((int)WellKnownParameterKey.DetectionUnitStatus).ToString(),
                            Value = (int)status
                        }
                }
            };

            diagnosticStatuses.Items.Add(diagnosticStatus);

            Logger.Info($"Sending diagnostic status: {status}");

            // A failed send is only logged; the status is not retried until the next ping.
            if (!messageBroker.Send(config.DiagnosticStatusQueue, diagnosticStatuses))
            {
                Logger.Warn("Current diagnostic status has not been sent");
            }
        }

        #region Reads Stream

        /// <summary>
        /// Runs on the stream timer for every cached unit; units already connected or connecting
        /// return at once in ReadStreamFromAccessPoint.
        /// </summary>
        private void ReadStreams(object state)
        {
            foreach (var du in detectionunitsCache)
            {
                ReadStreamFromAccessPoint(du);
            }
        }

        private void ReadStreamFromAccessPoint(Asset du)
        {
            var ipAddress = du.Parameters.FirstOrDefault(p => p.Key == "IP_ADDRESS" && p.Value != null).Value.ToString();
            var port = 9500;

            lock (locker)
            {
                // The check and the later add happen under separate locks, so this check covers
                // only attempts that were already recorded before it.
                if (connectedIPs.Any(ip => ip == ipAddress) || tryingToConnectIPs.Any(ip => ip == ipAddress))
                {
                    return;
                }
            }

            try
            {
                Logger.Info($"Opening socket to {ipAddress}:{port}");

                var ip = IPAddress.Parse(ipAddress);
                var endPoint = new IPEndPoint(ip, port);

                // The address family comes from the parsed IP, so the same code opens IPv4 or IPv6
                // sockets.
                var sender = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                lock (locker)
                {
                    tryingToConnectIPs.Add(ipAddress);
                }

                // The socket is passed as the state object and read back from AsyncState in the
                // callback.
                sender.BeginConnect(ip, port, asyncResult =>
                {
                    lock (locker)
                    {
                        // Clearing the pending mark first, on success and on failure alike, lets a
                        // later tick try this address again.
                        tryingToConnectIPs.Remove(ipAddress);
                    }

                    var socket = asyncResult.AsyncState as Socket;

                    try
                    {
                        socket.EndConnect(asyncResult);
                        lock (locker)
                        {
                            connectedIPs.Add(ipAddress);
                        }
                    }
                    catch (Exception)
                    {
                        // A failed connect closes the socket and ends the callback without
                        // starting any receive.
                        socket.Close();

                        lock (locker)
                        {
                            connectedIPs.Remove(ipAddress);
                        }

                        return;
                    }


                    Logger.Info($"Socket to {ipAddress}:{port} opened");

                    // The delegate is declared before it is assigned so its own body can pass it
                    // to BeginReceive and keep the receive loop going.
                    AsyncCallback callback = null;
                    // One buffer is reused for every receive on this socket; each chunk is decoded
                    // into a string before the next BeginReceive is issued.
                    var data = new byte[4096]; //Define the bytes to hold incomming data

                    callback = ar =>
                    {
                        try
                        {
                            int bytesRead = socket.EndReceive(ar);

                            // A read of zero bytes means the peer has closed the stream, so the
                            // socket is closed and the address is freed for a later reconnect.
                            if (bytesRead > 0)
                            {
                                var message = Encoding.ASCII.GetString(data, 0, bytesRead);

                                GetDiagnosticData(du, message);

                                // Receiving starts again only after the current chunk has been
                                // processed, so chunks from one socket are handled one at a time.
                                socket.BeginReceive(data, 0, data.Length, SocketFlags.None, callback, null);
                            }
                            else
                            {

                                Logger.Info($"Socket to {ipAddress}:{port} going to be closed");

                                socket.Close();

                                lock (locker)
                                {
                                    connectedIPs.Remove(ipAddress);
                                }
                            }
                        }
                        catch (Exception ex2)
                        {
                            // Errors while receiving or parsing close the socket in the same way
                            // as a normal end of stream.
                            Logger.Warn($"Error while getting the stream: {ex2}");

                            socket.Close();

                            lock (locker)
                            {
                                connectedIPs.Remove(ipAddress);
                            }
                        }
                    };

                    socket.BeginReceive(data, 0, data.Length, SocketFlags.None, callback, null);
                }, sender);
            }
            catch (Exception ex)
            {
                Logger.Warn($"Error while managing TCP stream to {ipAddress}:{port}: {ex}");

                lock (locker)
                {
                    connectedIPs.Remove(ipAddress);
                }
            }
        }

        private void GetDiagnosticData(Asset accessPoint, string receivedMessages)
        {
            // A chunk can hold several newline-separated lines. Empty and "\0" entries are
            // dropped, and the rest are handled in the order of their packet numbers.
            var messages = receivedMessages.Split("\n").ToList().Where(x => x != "\0" && !string.IsNullOrEmpty(x)).OrderBy(x => int.TryParse(x.Split(",")[0], out var nr) ? nr : -1);

            foreach (var receivedmessage in messages)
            {
                // Each line builds its own collection, so every line is sent as a separate
                // message.
                var diagnosticStatuses = new DiagnosticStatusCollection
                {
                    Items = new List<DiagnosticStatus>()
                };

                var parts = receivedmessage.Split(",");

                // Detectors are looked up by the unit's Id; the whole lookup is outside the try,
                // so an exception here is not caught by the handler below.
                var detectors = detectorsCache[accessPoint.Id];

                try
                {
                    // The first field is the packet number and the second the timestamp. If it is
                    // not a date, this throws and the line is logged and skipped.
                    var mvdsDateTime = DateTime.ParseExact(parts[1], "yyyyMMddHHmmss.FFFF", CultureInfo.InvariantCulture);

                    for (var i = 0; i < detectors.Count; i++)
                    {
                        // The status is read from the field four places after the field equal to
                        // the detector's code; a detector whose code is not in the line is skipped.
                        // A bad index or a non-numeric value throws, and the catch below then drops
                        // the whole line.
                        var codeIndex = Array.FindIndex(parts, x => x == detectors.ElementAt(i).Code);
                        if (codeIndex < 0)
                        {
                            continue;
                        }

                        // Example: if a detector's code is the field at index 3, its status is
                        // read from index 7.
                        var detectorStatus = int.Parse(parts[codeIndex + 4]);

                        var detectorState = WellKnownDetectionUnitStatusType.Active;

                        // Status 0 gives Active and any positive value gives Inactive. A negative
                        // value also stays Active.
                        if (detectorStatus > 0)
                        {
                            detectorState = WellKnownDetectionUnitStatusType.Inactive;
                        }

                        var diagnosticStatus = new DiagnosticStatus
                        {
                            AssociatedAsset = detectors.ElementAt(i).Uid,
                            StatusTime = Clock.Now,
                            LastUpdateTime = Clock.Now,
                            Parameters = new List<Parameter>
                            {
                                new Parameter
                                {
                                    Key = ((int)WellKnownParameterKey.DetectionUnitStatus).ToString(),
                                    Value = (int)detectorState
                                }
                            }
                        };

                        diagnosticStatuses.Items.Add(diagnosticStatus);

                        // The resolved dictionary keeps the latest state for each detector Uid,
                        // and each parsed line overwrites it.
                        dependencyResolver.Resolve<Dictionary<string, WellKnownDetectionUnitStatusType>>().AddOrUpdate(detectors.ElementAt(i).Uid, detectorState);
                    }

                    // A line that matched no detector code sends nothing.
                    if (diagnosticStatuses.Items.Any())
                    {
                        if (!messageBroker.Send(config.DiagnosticStatusQueue, diagnosticStatuses))
                        {
                            Logger.Warn("Current diagnostic statuses for detectors have not been sent");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn($"[Error in decoding the message (considering total detecotrs count for detection unit {accessPoint.Id}: {detectors.Count}) {receivedmessage}] {ex}");
                }




                // Packet Nr. 0,20180421163550.7577,165,0,8,01,02,00,-,-,-,-,-,-,-,-
                //- Nr: nummero progressivo al campione (max: 65535)
                //- Timestamp I: timestamp di inizio campionamento
                //- Delta: intervallo in millisecondi utilizzato per il campionamento
                //- VDS
                //- Nr dei sesnori attivati
                //- Seria Nr dei sensori da 01 a 16, se è “-“, questo sensore non è abilitato
                //- Stato del sensore:
                //00 = ON
                //01 = OFF
                //Max length stringa TCP 256 bytes




                //• Nr: progressive number of the sample (max: 65535)
                //• Timestamp I: timestamp of start of sampling
                //• Delta: interval in milliseconds used for the sampling
                //• VDS 
                //• Number of the activated sensors
                //• Serial number of the sensors from 01 to 16, if is -, this sensor is not enabled
                //• Status of the sensor; 
                //00 = ON 
                //01 = OFF
                //Max length TCP string 256 bytes                   
            }
        }
        #endregion



        private void InitializeTimers()
        {
            // ReadStreams runs on its own timer, separate from the base timer that drives the
            // pings.
            timerForConnectingToDevices = TimerFactory.CreateInstance(ReadStreams, 120, "ConnectingToDevices");
            timerForConnectingToDevices.Start();
        }

        protected override void Dispose(bool disposing)
        {
            // The null-conditional covers the case where ExecuteAsync returned early and this
            // timer was never created.
            timerForConnectingToDevices?.Dispose();
            base.Dispose(disposing);
        }
    }
}
