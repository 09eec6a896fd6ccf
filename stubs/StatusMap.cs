// Stand-in for Braroro.Elvovia.TC.Libs.StatusMap (the maker's chassis, not to be had here): the assets are read from
// the JSON file that StatusMap:File names, an array of { Id, Uid, Description, Type, Parameters: { key: value } }.
using System.IO;
using System.Linq;
using Braroro.Elvovia.TC.Libs.DataModels;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;

namespace Braroro.Elvovia.TC.Libs.StatusMap
{
    public interface IStatusMap
    {
        IAssetMap Asset { get; }
    }

    public interface IAssetMap
    {
        Asset[] GetAll(AssetType type);
    }

    public class FileStatusMap : IStatusMap, IAssetMap
    {
        private readonly string file;

        public FileStatusMap(IConfiguration configuration)
        {
            file = configuration["StatusMap:File"];
        }

        public IAssetMap Asset => this;

        /// <summary>
        /// The assets of the type; a parameter whose value is a JSON array comes back as string[].
        /// </summary>
        public Asset[] GetAll(AssetType type)
        {
            return JArray.Parse(File.ReadAllText(file))
                .Where(asset => (string)asset["Type"] == type.ToString())
                .Select(asset => new Asset
                {
                    Id = (int)asset["Id"],
                    Uid = (string)asset["Uid"],
                    Description = (string)asset["Description"],
                    Parameters = ((JObject)asset["Parameters"]).Properties()
                        .Select(p => new Parameter(p.Name, p.Value is JArray array ? array.ToObject<string[]>() : ((JValue)p.Value).Value))
                        .ToList()
                })
                .ToArray();
        }
    }
}
