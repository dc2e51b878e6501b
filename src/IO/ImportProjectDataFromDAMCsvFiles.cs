/*
 * Imports a project's surface lines, characteristic points and soil profiles from three fixed-name
 * csv files in a chosen folder. It offers them as lists of SelectorItem for the user to pick from.
 * UpdateSelectorLists drives the run: it reads soil profiles using the Soils set on this object,
 * reads surface lines, then attaches and prunes characteristic points. Finally it converts each
 * line to local coordinates while building its selector list. A missing folder ends the run
 * silently, and a missing file throws. Import errors are collected in ImportCsvLogMessages, and
 * the Selected properties map the chosen selector back to its object by name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Quarovan.Geometry;
using Quarovan.Geotechnics.IO.Importers;
using Quarovan.Geotechnics.Soils;
using Quarovan.Geotechnics.SurfaceLines;
using Quarovan.Standard.Attributes;
using Quarovan.Standard.EventPublisher;
using Quarovan.Standard.Language;
using Quarovan.Standard.Logging;

namespace Quarovan.FlowSlide.Data.IO
{
    public class ImportProjectDataFromDAMCsvFiles
    {
        private const string CHARACTERISTIC_POINT_FILE_NAME = "characteristicpoints.csv";
        private const string SURFACE_LINES_FILE_NAME = "surfacelines.csv";
        private const string SOIL_PROFILES_FILE_NAME = "soilprofiles.csv";
        /// <summary>
        /// This list is readonly and returned directly, so callers see the same list that each run
        /// clears and refills.
        /// </summary>
        private readonly IList<LogMessage> importCsvLogMessages = new List<LogMessage>();
        private string importFolder;
        private List<SelectorItem> soilProfileSelectorList = new List<SelectorItem>();
        /// <summary>
        /// Null until a run has read soilprofiles.csv; both object lists are replaced wholesale on
        /// each run rather than updated.
        /// </summary>
        private List<SoilProfile1D> soilProfileList;
        private SoilList soils;
        private List<SelectorItem> surfaceLineSelectorList = new List<SelectorItem>();
        private List<SurfaceLine2> surfaceLineList;

        /// <summary>
        /// Log messages during importing csv files.
        /// </summary>
        public IList<LogMessage> ImportCsvLogMessages
        {
            get { return importCsvLogMessages; }
        }

        /// <summary>
        /// Get the selected SurfaceLine
        /// </summary>
        [XmlIgnore]
        public SurfaceLine2 SelectedSurfaceLine
        {
            get
            {
                // If several items are selected, the first one wins. The item's Id is its Tag's
                // ToString(), so a line is found only when that text equals the line's Name;
                // otherwise the result is null.
                SelectorItem selectedSurfaceLineSelector = surfaceLineSelectorList.FirstOrDefault(x=>x.Selected);

                if (selectedSurfaceLineSelector != null)
                {
                    return surfaceLineList.FirstOrDefault(x => x.Name == selectedSurfaceLineSelector.Id);
                }
                return null;
            }
        }

        /// <summary>
        /// Get the select SoilProfile
        /// </summary>
        [XmlIgnore]
        public SoilProfile1D SelectedSoilProfile
        {
            get
            {
                SelectorItem selectedSoilProfileSelector = soilProfileSelectorList.FirstOrDefault(x => x.Selected);

                if (selectedSoilProfileSelector != null)
                {
                    return soilProfileList.FirstOrDefault(x => x.Name == selectedSoilProfileSelector.Id);
                }
                return null;
            }
        }

        /// <summary>
        /// The Folder where the csv input-files reside.
        /// </summary>
        [XmlIgnore]
        [LabelAttribute("Select import folder")]
        [Description("Select the folder from which the csv data files will be imported")]
        public string ImportFolder
        {
            get
            {
                return importFolder;
            }
            set
            {
                // Both events fire on every assignment, even when the value is unchanged.
                DataEventPublisher.BeforeChange(this, nameof(ImportFolder));
                importFolder = value;
                DataEventPublisher.AfterChange(this, nameof(ImportFolder));
            }
        }

        [Translation("empty_text")]
        public List<SelectorItem> SurfaceLineSelectorList
        {
            get { return surfaceLineSelectorList; }
            set { surfaceLineSelectorList = value; }
        }

        [Translation("empty_text")]
        public List<SelectorItem> SoilProfileSelectorList
        {
            get { return soilProfileSelectorList; }
            set { soilProfileSelectorList = value; }
        }

        public SoilList Soils
        {
            get { return soils; }
            set { soils = value; }
        }

        /// <summary>
        /// Updates the SurfaceLinesSelectorsList, SoilProfilesSelectorsList, CharacteristicPointsSelectorsLists
        /// </summary>
        public void UpdateSelectorLists()
        {
            // A missing folder leaves the lists and the log from the previous run as they were.
            if (!Directory.Exists(importFolder))
            {
                return;
            }

            // Clearing here keeps only this run's messages. The order below matters:
            // characteristic points are read onto surfaceLineList, so surface lines must be loaded
            // first. Coordinates are converted last, after the points have been read against the
            // lines as they came from file.
            importCsvLogMessages.Clear();

            // read the soil profiles csv file and set the SoilProfiles selectorlist
            UpdateSoilProfiles();
            // read the surfaceline csv file and set the SurfaceLines selectorlist
            UpdateSurfaceLines();

            // read the characteristic points csv file and add the points to the SurfaceLines
            UpdateCharacteristicPoints();

            // This step also rebuilds the surface line selector list, so selections made before
            // the run are lost.
            ConvertSurfaceLinesToLocalCoordinates();
        }

        private void UpdateSurfaceLines()
        {
            string surfaceLineCsvFile = Path.Combine(importFolder, SURFACE_LINES_FILE_NAME);
            if (File.Exists(surfaceLineCsvFile))
            {
                // A fresh list is made each run. The surface line selectors are built from it
                // later in ConvertSurfaceLinesToLocalCoordinates, not here.
                surfaceLineList = new List<SurfaceLine2>();
                var importer = new SurfaceLinesImporter();
                IList<SurfaceLine2> allSurfaceLines = importer.ReadSurfacesLines(surfaceLineCsvFile);
                foreach (var surfaceLine in allSurfaceLines)
                {
                    surfaceLineList.Add(surfaceLine);
                }

                foreach (LogMessage logMessage in importer.ErrorMessages)
                {
                    // Importer messages are re-wrapped as errors with this object as their source,
                    // whatever type they had.
                    var newLogMessage = new LogMessage(LogMessageType.Error, this, logMessage.Message);
                    importCsvLogMessages.Add(newLogMessage);
                }
            }

            else
            {
                var text = LocalizationManager.GetTranslatedText(typeof(ImportProjectDataFromDAMCsvFiles), "MissingFileId");
                // A missing file aborts the whole update, but the soil profiles already read
                // earlier in the same run stay in place.
                throw new ImportProjectDataFromDAMCsvFilesException($"{surfaceLineCsvFile} : {text}");
            }
        }

        private void UpdateCharacteristicPoints()
        {
            // import characteristic points and add them to the existing surfacelines
            string characteristicPointsCsvFile = Path.Combine(importFolder, CHARACTERISTIC_POINT_FILE_NAME);
            if (File.Exists(characteristicPointsCsvFile))
            {
                var characteristicPointsImporter = new CharacteristicPointsImporter();
                // Read receives the surface line list and attaches the points to those lines.
                characteristicPointsImporter.Read(characteristicPointsCsvFile, surfaceLineList);
                foreach (LogMessage logMessage in characteristicPointsImporter.ErrorMessages)
                {
                    var newLogMessage = new LogMessage(LogMessageType.Error, this, logMessage.Message);
                    importCsvLogMessages.Add(newLogMessage);
                }
                // Pruning runs after the read, so every line keeps only the characteristic point
                // types that the mechanism shows.
                PruneNonFlowSlideCharacteristicPoints();
            }

            else
            {
                var text = LocalizationManager.GetTranslatedText(typeof(ImportProjectDataFromDAMCsvFiles), "MissingFileId");
                throw new ImportProjectDataFromDAMCsvFilesException($"{characteristicPointsCsvFile} : {text}");
            }
        }

        private void PruneNonFlowSlideCharacteristicPoints()
        {
            // remove all non flowslide characteristic points
            foreach (var surfaceLine in surfaceLineList)
            {
                FlowSlideCharacteristicPointPruner.Prune(surfaceLine);
            }
        }

        private void ConvertSurfaceLinesToLocalCoordinates()
        {
            // convert the coordinates of the surfacelines to local coordinates
            surfaceLineSelectorList.Clear();

            foreach (SurfaceLine2 surfaceLine in surfaceLineList)
            {
                // A new converter is used for each line, because each converter defines its global
                // frame from that line's own geometry before converting that geometry to local X
                // and Z.
                var coordinateConverter = new CoordinateSystemConverter();
                coordinateConverter.DefineGlobalXYZBasedOnLine(surfaceLine.Geometry);
                coordinateConverter.ConvertGlobalXYZToLocalXZ(surfaceLine.Geometry);
                // New items start unselected, so SelectedSurfaceLine stays null until one is
                // picked.
                var selectorItem = new SelectorItem
                {
                    Tag = surfaceLine,
                    Selected = false
                };
                surfaceLineSelectorList.Add(selectorItem);
            }
        }

        private void UpdateSoilProfiles()
        {
            string soilProfileCsvFile = Path.Combine(importFolder, SOIL_PROFILES_FILE_NAME);
            if (File.Exists(soilProfileCsvFile))
            {
                // The soil selector list is cleared only when the file exists; otherwise the
                // method throws before touching it.
                soilProfileSelectorList.Clear();
                var soilProfileCsvImporter = new SoilProfilesImporter();

                // The Soils assigned to this object are passed to the importer along with the
                // file.
                soilProfileList = soilProfileCsvImporter.ReadSoilProfiles(soilProfileCsvFile, soils);
                foreach (var soilProfile in soilProfileList)
                {
                    var selectorItem = new SelectorItem
                    {
                        Tag = soilProfile,
                        Selected = false
                    };
                    soilProfileSelectorList.Add(selectorItem);
                }

                foreach (LogMessage logMessage in soilProfileCsvImporter.ErrorMessages)
                {
                    var newLogMessage = new LogMessage(LogMessageType.Error, this, logMessage.Message);
                    importCsvLogMessages.Add(newLogMessage);
                }
            }

            else
            {
                var text = LocalizationManager.GetTranslatedText(typeof(ImportProjectDataFromDAMCsvFiles), "MissingFileId");
                throw new ImportProjectDataFromDAMCsvFilesException($"{soilProfileCsvFile} : {text}");
            }
        }
    }
}
