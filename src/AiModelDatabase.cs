using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BellaRia
{
    /// <summary>
    /// Maps installed AI model definitions to aircraft ICAO types and airlines.
    /// </summary>
    public class AiModel
    {
        /// <summary> Folder name that holds the model definition </summary>
        public string folderName;
        /// <summary> Name of the model </summary>
        public string modelName;
        /// <summary> Value of the atc_airline entry </summary>
        public string atcAirline;
        /// <summary> Value of the ui_variation entry </summary>
        public string uiVariation;
        /// <summary> Aircraft types this model is mapped to </summary>
        public List<string> typeMappings;
        /// <summary> Airline this model is mapped to </summary>
        public string airlineMapping;
        /// <summary> Value of the atc_parking_types entry </summary>
        public string atcParkingTypes;
        /// <summary> Wingspan of the model </summary>
        public double wingSpan;
        /// <summary>
        /// Kept out of the XML so the count is not saved with the catalogue.
        /// </summary>
        [XmlIgnore]
        public int brokenCounter;
        [XmlIgnore]
        public double runwayLength;

        /// <summary>
        /// Parameterless constructor is required by XmlSerializer to rebuild entries on load.
        /// </summary>
        public AiModel() { }

        public AiModel(string folderName, string modelName, string atcAirline, string uiVariation, string atcParkingTypes, double wingSpan)
        {
            this.folderName = folderName.Trim();
            this.modelName = modelName.Trim();
            this.atcAirline = atcAirline.Trim();
            this.uiVariation = uiVariation.Trim();
            // A null parking-types value becomes empty, so the cargo test never sees null from
            // this constructor; the other four strings are trimmed without a null check and must
            // not be null.
            this.atcParkingTypes = atcParkingTypes != null ? atcParkingTypes.Trim() : "";
            this.wingSpan = wingSpan;
        }

        [XmlIgnore]
        public bool IsCargoPlane
        {
            // Plain case-sensitive substring match, so "CARGO" or "CRG" anywhere in the entry
            // counts, but lowercase "cargo" does not.
            get { return atcParkingTypes != null && (atcParkingTypes.Contains("CARGO") || atcParkingTypes.Contains("CRG")); }
        }
    }

    public class AiModelDatabase
    {
        public int version;
        /// <summary> All AI Models. </summary>
        public List<AiModel> models;
        public List<string> brokenModels;
    }
}
