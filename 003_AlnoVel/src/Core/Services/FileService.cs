using System;
using System.Collections.Generic;
using System.IO;
using AlnoVel.Core.Geometry;
using AlnoVel.Core.Infrastructure;
using AlnoVel.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AlnoVel.Core.Services
{
    /// <summary>
    /// Business logic layer for managing <see cref="VegetationRegistry"/> plant registry data.
    /// Provides methods to load, save, and parse plant metadata used in visualization.
    /// </summary>
    public class FileService
    {
        /// <summary>
        /// Assets are kept under the application settings folder: named plants in assets/plants and
        /// server plants in the server subfolder, one .bim file per plant.
        /// </summary>
        private const string AssetFileExtension = ".bim";
        private const string PlantRegistryMetadata = "metadata.json";
        private const string PlantsAssetFolder = "assets/plants";
        private const string ServerPlantAssetFolder = "assets/plants/server";
        private const string ServerPlantModel = "plant.bim";


        /// <summary>
        /// Private constructor to prevent external instantiation.
        /// </summary>
        private FileService()
        {
        }

        // Private holder for the lazy instance.
        private static readonly Lazy<FileService> _instance = new Lazy<FileService>(() => new FileService());

        /// <summary>
        /// A single lazily created instance shared by all callers.
        /// </summary>
        public static FileService Instance => _instance.Value;

        public void SaveToDisk(IRegistry data)
        {
            // Handle the different cases
            switch (data)
            {
                case VegetationRegistry vegetationRegistry:
                    SaveVegetationRegistry(vegetationRegistry);
                    break;

                // Registry types other than VegetationRegistry are ignored silently.
                default:
                    break;
            }
        }

        #region Save / Write Logic

        /// <summary>
        /// Saves the provided registry instance to disk. If the version of the current plant planting data
        /// does not match what has been saved to the associated metadata file, the version in the metadata file
        /// will be updated, along with the versions for the .bim files contained in the assets/plants" folder.
        /// </summary>
        /// <param name="vegetationRegistry">The registry object to save.</param>
        private void SaveVegetationRegistry(VegetationRegistry vegetationRegistry)
        {
            // If the version differs from what's saved on the new file, overwrite the performance asset .bim files with the new data
            if (vegetationRegistry.Version != Instance.ReadVegetationRegistryVersionToMetadataFile())
            {
                // Writes the version after the assets; if writing an asset throws, the metadata
                // keeps the old version and the next save writes the assets again.
                Instance.WritePlantsToDotbimFiles(vegetationRegistry.Plants);
                Instance.WriteServerPlantsToDotbimFiles(vegetationRegistry.ServerPlants);
                Instance.WriteVegetationRegistryVersion(vegetationRegistry.Version);
            }
        }

        /// <summary>
        /// Returns null when the file is missing, empty, has no "version" or holds an unparsable
        /// version, so the registry counts as changed and all assets are written again.
        /// </summary>
        private Version? ReadVegetationRegistryVersionToMetadataFile()
        {
            // Read the saved version from the metadata file
            string filePath = GetPlantRegistryMetadataFile();
            
            if (!File.Exists(filePath))
            {
                // If the file doesn't exist, we assume that the the .bim assets are out of sync with plant version
                return null;
            }

            string fileContent = File.ReadAllText(filePath);
            if (string.IsNullOrWhiteSpace(fileContent))
            {
                // If the file is empty, we assume that the the .bim assets are out of sync with plant version
                return null;
            }

            // Text that is not a valid JSON object throws here instead of returning null.
            var json = JObject.Parse(fileContent);
            if (json.TryGetValue("version", out JToken versionToken))
            {
                string versionString = versionToken.Value<string>();
                if (!string.IsNullOrWhiteSpace(versionString) && Version.TryParse(versionString, out var version))
                {
                    return version;
                }
            }

            return null;
        }

        /// <summary>
        /// Saves the specified version to the metadata file as a string. Like this: "version": "1.2.3"
        /// </summary>
        private void WriteVegetationRegistryVersion(Version version)
        {
            string filePath = GetPlantRegistryMetadataFile();
            var json = new JObject { ["version"] = version.ToString() };
            // Overwrites the whole metadata file with only the version key.
            File.WriteAllText(filePath, json.ToString(Formatting.Indented));
        }

        #endregion Save / Write Logic

        #region Read / Load Logic

        private dotbim.File ReadSavedPlantDotbimFile(string displayName)
        {
            // Named plants are looked up by display name, not by GUID.
            string filePath = Path.Combine(GetPlantsAssetFolder(), displayName + AssetFileExtension);

            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException($"The .bim file for genus '{displayName}' was not found at {filePath}");
            }

            return dotbim.File.Read(filePath);
        }

        private Dictionary<Guid, dotbim.File> ReadSavedServerPlantDotbimFiles()
        {
            string folderPath = GetServerPlantAssetFolder();

            if (!Directory.Exists(folderPath))
            {
                throw new DirectoryNotFoundException($"The folder does not exist: {folderPath}");
            }

            var serverPlants = new Dictionary<Guid, dotbim.File>();
            var files = Directory.EnumerateFiles(folderPath, "*.bim");

            foreach (var file in files)
            {
                string fileName = Path.GetFileNameWithoutExtension(file);
                // Files whose names are not GUIDs are skipped.
                if (Guid.TryParse(fileName, out Guid guidFromFile))
                {
                    try
                    {
                        dotbim.File parsedBimFile = dotbim.File.Read(file);
                        serverPlants[guidFromFile] = parsedBimFile;
                    }
                    catch (Exception)
                    {
                        // Any read failure becomes this exception; the original error is not kept
                        // as the inner exception.
                        throw new InvalidOperationException($"Invalid .bim file name: '{fileName}.bim'.");
                    }
                }
            }

            return serverPlants;
        }

        private Dictionary<Guid, dotbim.File> ReadAllSavedPlantsDotbimFiles()
        {
            var savedPlants = new Dictionary<Guid, dotbim.File>();
            string plantFolder = GetPlantsAssetFolder();

            if (!Directory.Exists(plantFolder))
            {
                throw new DirectoryNotFoundException($"Plants asset folder not found at {plantFolder}");
            }

            // Only *.bim files are read, so metadata.json in the same folder is skipped; the
            // server subfolder is not searched.
            string[] files = Directory.GetFiles(plantFolder, "*.bim");
            
            foreach (string file in files)
            {
                var fileName = Path.GetFileNameWithoutExtension(file);
                dotbim.File parsedBimFile = ReadSavedPlantDotbimFile(fileName);

                // The GUID comes from the first element, not from the file name; a later file with
                // the same GUID replaces the earlier one.
                if (parsedBimFile.Elements.Count > 0 && Guid.TryParse(parsedBimFile.Elements[0].Guid, out Guid guid))
                {
                    savedPlants[guid] = parsedBimFile;
                }
                else
                {
                    throw new InvalidDataException("Invalid or missing Guid in BIM file: " + file);
                }
            }

            return savedPlants;
        }

        #endregion Read / Load Logic

        #region Writer Methods For .bim Files

        /// <summary>
        /// Writes all plants from the specified dictionary to .bim files in the plants asset folder.
        /// </summary>
        /// <param name="plants">A dictionary mapping <see cref="Guid"/> objects to <see cref="PlantRegistryModel"/> instances to be exported.</param>
        private void WritePlantsToDotbimFiles(Dictionary<Guid, PlantRegistryModel> plants)
        {
            // Loop through and create .bim files for each plant
            foreach (KeyValuePair<Guid, PlantRegistryModel> plant in plants)
            {
                // Extract the necessary information
                var reg = plant.Value;

                // Files are named by DisplayName, so two plants with the same display name
                // overwrite each other's file.
                dotbim.File bimFile = DotbimHelper.BuildDotbimFile(
                    reg.Category.ToString(),
                    reg.Serialize(Formatting.None),
                    reg.Mesh,
                    plant.Key  // use the dictionary key as the GUID
                );

                // Save the .bim file to disk
                Instance.WriteAsset(bimFile, reg.DisplayName);
            }
        }

        private void WriteServerPlantsToDotbimFiles(Dictionary<Guid, SeverPlantDefinition> serverPlants)
        {
            // Loop through and create .bim files for each plant
            foreach (KeyValuePair<Guid, SeverPlantDefinition> plant in serverPlants)
            {
                // Extract the necessary information
                var reg = plant.Value;

                // Create BIM file using the extracted mesh
                dotbim.File bimFile = DotbimHelper.BuildDotbimFile(
                    "ServerPlant",
                    reg.Serialize(Formatting.None),
                    reg.Mesh,
                    plant.Key  // use the dictionary key as the GUID
                );

                // Save the .bim file to disk
                Instance.WriteServerAsset(bimFile);
            }
        }
        #endregion Writer Methods For .bim Files

        #region Writer Methods For Asset Files
        /// <summary>
        /// Always writes to the fixed plant.bim name, so each call replaces the previous server
        /// model.
        /// </summary>
        private void WriteServerPlantToDotbimFile(SeverPlantDefinition serverPlant)
        {
            dotbim.File bimFile = DotbimHelper.BuildDotbimFile(
                "ServerPlant",
                serverPlant.Serialize(Formatting.Indented),
                serverPlant.Mesh
            );
            string filePath = Path.Combine(GetServerPlantAssetFolder(), ServerPlantModel);

            // Save the .bim file to disk
            bimFile.Save(filePath, true);
        }

        private void WriteAsset(dotbim.File file, string assetName)
        {
            string filePath = Path.Combine(GetPlantsAssetFolder(), assetName + AssetFileExtension);
            // The file at that path is overwritten.
            file.Save(filePath, true);
        }

        private void WriteServerAsset(dotbim.File file)
        {
            // The first element's GUID becomes the file name; an empty Elements list throws here.
            var id = file.Elements[0]?.Guid;
            string filePath = Path.Combine(GetServerPlantAssetFolder(), id + AssetFileExtension);
            file.Save(filePath, true);
        }

        #endregion Writer Methods For Asset Files

        #region Helper Methods

        /// <summary>
        /// Returns the path to the plant registry metadata file.
        /// </summary>
        private static string GetPlantRegistryMetadataFile()
        {
            return Path.Combine(GetPlantsAssetFolder(), PlantRegistryMetadata);
        }

        /// <summary>
        /// Returns the path to the plants asset folder.
        /// </summary>
        private static string GetPlantsAssetFolder()
        {
            // Creates the folder on first use, so later existence checks on it always succeed.
            string assetFolderPath = Path.Combine(TokensHandler.GetApplicationSettingsFolder(), PlantsAssetFolder);

            // Ensure the directory exists
            if (!Directory.Exists(assetFolderPath))
            {
                Directory.CreateDirectory(assetFolderPath);
            }

            return assetFolderPath;
        }

        /// <summary>
        /// Returns the path to the server plants asset folder.
        /// </summary>
        private static string GetServerPlantAssetFolder()
        {
            string assetFolderPath = Path.Combine(TokensHandler.GetApplicationSettingsFolder(), ServerPlantAssetFolder);

            // Ensure the directory exists
            if (!Directory.Exists(assetFolderPath))
            {
                Directory.CreateDirectory(assetFolderPath);
            }

            return assetFolderPath;
        }

        #endregion Helper Methods
    }
}
