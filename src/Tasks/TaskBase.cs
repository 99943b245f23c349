/*
 * Base for hosted tasks; GetDevices rebuilds two caches from the status map: detection units of
 * one device type, and for each of them its linked traffic detectors.
 */
using System;
using Braroro.Elvovia.TC.Libs.Abstractions.ServiceHosting;
using Braroro.Elvovia.TC.Libs.DataModels;
using Braroro.Elvovia.TC.Libs.StatusMap;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Tasks
{
    public abstract class TaskBase : HostedServiceBase
    {
        private readonly IStatusMap statusMap;
        protected List<Asset> detectionunitsCache = new List<Asset>();
        protected Dictionary<int, List<Asset>> detectorsCache = new Dictionary<int, List<Asset>>();

        public TaskBase(
           IStatusMap statusMap
            )
        {
            this.statusMap = statusMap ?? throw new ArgumentNullException(nameof(statusMap));
        }

        protected void GetDevices()
        {
            // Both caches are emptied first, so each call replaces earlier results instead of
            // adding to them.
            detectionunitsCache.Clear();
            detectorsCache.Clear();

            detectionunitsCache.AddRange(statusMap.Asset.GetAll("DetectionUnit").Where(x => x.DeviceType == "SensysNetworks").ToList());

            List<Asset> detectors = statusMap.Asset.GetAll("TrafficDetector").ToList();
            foreach (var accessPoint in detectionunitsCache)
            {
                // A detector is kept when its detectionunitid parameter, matched
                // case-insensitively, equals the unit Id as text and its progressid parameter is
                // 1. For example, unit 42 keeps a detector with detectionunitid 42 and progressid
                // 1. A unit with no such detectors gets an empty list.
                detectorsCache[accessPoint.Id] = detectors.Where(x => x.Parameters.Any(a => a.Key.ToLower() == "detectionunitid" && a.Value != null && a.Value.ToString() == accessPoint.Id.ToString()) && x.Parameters.Any(i => i.Key.ToLower() == "progressid" && i.Value != null && (int)i.Value == 1)).ToList();
            }
        }
    }
}
