using System.Collections.Generic;

namespace IXLANO.Models.GameControl
{
    /// <summary>
    /// Root of an exported game settings file (.backhfs): the game's id and its settings rows.
    /// </summary>
    public class ExportDataStructureModel
    {
        public int Game_Map_Id { get; set; }
        public List<ExportImportDataModel> exportImportDatas { get; set; }
    }

    /// <summary>
    /// One exported settings row: the effect, its control, its motors and the game's connection values.
    /// </summary>
    public class ExportImportDataModel
    {
        public int Game_Setting_Id { get; set; }
        public int Game_Id { get; set; }
        public int GMSID { get; set; }
        public string Setting_Name { get; set; }
        public bool Value { get; set; }
        public bool IsActive { get; set; }
        public int Game_SD_Id { get; set; }
        public string ControlName { get; set; }
        public int VibrationIntensity { get; set; }
        public bool IsFirstMotorOn { get; set; }
        public bool IsSecondMotorOn { get; set; }
        public bool IsThirdMotorOn { get; set; }
        public bool IsFourthMotorOn { get; set; }
        public bool IsFifthMotorOn { get; set; }
        public bool IsSixethMotorOn { get; set; }
        public bool IsSeventhMotorOn { get; set; }
        public bool IsEightMotorOn { get; set; }
        public string GameIp { get; set; }
        public int GamePort { get; set; }
        public int Intensity { get; set; }
        public int EffectMode { get; set; }
    }
}
