// Stand-in for the maker's status map: the assets are read, on every call, from the JSON file that
// the setting StatusMap:AssetsFile names (relative to the base directory).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Braroro.Elvovia.TC.Libs.DataModels;
using Microsoft.Extensions.Configuration;

namespace Braroro.Elvovia.TC.Libs.StatusMap
{
    public interface IStatusMap
    {
        IAssetMap Asset { get; }
    }

    public interface IAssetMap
    {
        IEnumerable<Asset> GetAll(string type);
    }

    public class JsonStatusMap : IStatusMap, IAssetMap
    {
        private readonly string assetsFile;

        public JsonStatusMap(IConfiguration configuration)
        {
            assetsFile = Path.Combine(AppContext.BaseDirectory, configuration["StatusMap:AssetsFile"]);
        }

        public IAssetMap Asset => this;

        public IEnumerable<Asset> GetAll(string type)
        {
            var assets = JsonSerializer.Deserialize<List<Asset>>(File.ReadAllText(assetsFile)).Where(a => a.Type == type).ToList();

            // Whole numbers come back as int, any other value as its text.
            foreach (var parameter in assets.SelectMany(a => a.Parameters))
            {
                if (parameter.Value is JsonElement value)
                {
                    parameter.Value = value.ValueKind == JsonValueKind.Number && value.TryGetInt32(out var number) ? number : value.ToString();
                }
            }

            return assets;
        }
    }
}
