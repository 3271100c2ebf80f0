/*
 * String keys under which activity data is stored and looked up. Top-level keys name whole
 * datasets, and prefixed keys such as EM_, CalInfo_ or CVScanResult_ name fields inside them.
 * Several prefixed keys share the same text, so a key's text alone does not show which group it
 * belongs to.
 */
namespace Brimerel.QUASANIX.Common.Activity
{
    public static class ActivityDataKeys
    {
        // Data keys required to transition between instrument control plugins and the "Default" Calibration plugin
        // Transition to instrument control plugins
        public const string ElectronMultiplierResult               = "electronMultiplierCal";
        /// <summary>
        /// Text is "systemCheckCal", not a form of the constant's own name.
        /// </summary>
        public const string SystemCheckTuneMassData                = "systemCheckCal";
        /// <summary>
        /// Text is "calibrationInfo".
        /// </summary>
        public const string CalibrationParameters                  = "calibrationInfo";
        // The following data need to be added to go to the calibration plugins as they have not previously been
        // implemented and are needed to process the left over instrument control datasets
        public const string IonSourceParameters                    = "ionSourceInfo";
        public const string IonSourceOptParameters                 = "ionSourceOpt";
        public const string CVScanResult                           = "cvScanResult";
        /// <summary>
        /// The constant CVScanSettings has the text "faimsSettings", so searching for the string
        /// will not find the constant name.
        /// </summary>
        public const string CVScanSettings                         = "faimsSettings";

        // Transition to Calibration plugins
        public const string MassCalibrationSummary                 = "Summary";
        /// <summary>
        /// "Summary" and "Details" are capitalised, unlike the camel-case keys around them, and
        /// ordinary string comparison treats "Details" and "details" as different keys.
        /// </summary>
        public const string MassCalibrationDetailsResult           = "Details";
        /// <summary>
        /// A generic key with the plain text "data".
        /// </summary>
        public const string Data                                   = "data";

        #region The following data keys are no longer user visible
        /// <summary>
        /// The EM_ keys pair a Prev and a New key for each of A, B, EMVoltFS and EMVoltSRM, plus a
        /// single coarseCalValue key.
        /// </summary>
        public const string EM_CoarseCalValue               = "coarseCalValue";
        public const string EM_PrevA                        = "prevA";
        public const string EM_PrevB                        = "prevB";
        public const string EM_PrevEMVoltFS                 = "prevEMVoltFS";
        public const string EM_PrevEMVoltSRM                = "prevEMVoltSRM";
        public const string EM_NewA                         = "newA";
        public const string EM_NewB                         = "newB";
        public const string EM_NewEMVoltFS                  = "newEMVoltFS";
        public const string EM_NewEMVoltSRM                 = "newEMVoltSRM";

        /// <summary>
        /// The CalInfo_ keys hold two previous dates, for Q1 and for Q3, then polarity, quads and
        /// option.
        /// </summary>
        public const string CalInfo_PrevCalDateQ1           = "prevCalDateQ1";
        public const string CalInfo_PrevCalDateQ3           = "prevCalDateQ3";
        /// <summary>
        /// "polarity" is also the text of IonSourceOpt_Polarity and CVScanSettings_Polarity, so all
        /// three constants are equal strings.
        /// </summary>
        public const string CalInfo_Polarity                = "polarity";
        /// <summary>
        /// The plural "quads" differs from SysCheckCal_Quad, whose text is "quad".
        /// </summary>
        public const string CalInfo_Quad                    = "quads";
        public const string CalInfo_Option                  = "option";

        /// <summary>
        /// The IonSourceInfo_ keys name source type, spray voltage and current, three gas flows and
        /// two temperatures.
        /// </summary>
        public const string IonSourceInfo_SourceType        = "sourceType";
        public const string IonSourceInfo_SprayVolt         = "sprayVoltage";
        public const string IonSourceInfo_SprayCurrent      = "sprayCurrent";
        public const string IonSourceInfo_SheathGas         = "sheathGas";
        public const string IonSourceInfo_AuxGas            = "auxGas";
        public const string IonSourceInfo_SweepGas          = "sweepGas";
        /// <summary>
        /// The text "ionTransferTubeTemp" is longer than the constant name suggests.
        /// </summary>
        public const string IonSourceInfo_IonTransferTemp   = "ionTransferTubeTemp";
        public const string IonSourceInfo_VaporizerTemp     = "vaporizerTemp";

        /// <summary>
        /// The IonSourceOpt_ keys describe a sweep of start, stop and step values, plus its mass,
        /// tuned parameter, signal type, maximum intensity and sdValue.
        /// </summary>
        public const string IonSourceOpt_Polarity           = "polarity";
        public const string IonSourceOpt_SourceOpt          = "sourceOptimized";
        public const string IonSourceOpt_StartValue         = "startValue";
        public const string IonSourceOpt_StopValue          = "stopValue";
        public const string IonSourceOpt_StepSize           = "stepSize";
        public const string IonSourceOpt_SignalType         = "signalType";
        /// <summary>
        /// "mass" is shared with SysCheckCal_Mass and CVScanResult_Mass.
        /// </summary>
        public const string IonSourceOpt_Mass               = "mass";
        public const string IonSourceOpt_TunedParam         = "tunedParam";
        public const string IonSourceOpt_MaxIntensity       = "maxIntensity";
        public const string IonSourceOpt_SDValue            = "sdValue";

        /// <summary>
        /// The SysCheckCal_ keys record the quad, mass and device, the previous, optimised and new
        /// settings, and the percentage change.
        /// </summary>
        public const string SysCheckCal_Quad                = "quad";
        public const string SysCheckCal_Mass                = "mass";
        public const string SysCheckCal_Device              = "device";
        public const string SysCheckCal_PrevSetting         = "prevSetting";
        public const string SysCheckCal_OptSetting          = "optSetting";
        /// <summary>
        /// Text is the shortened "percentChange".
        /// </summary>
        public const string SysCheckCal_PercentageChange    = "percentChange";
        public const string SysCheckCal_NewDeviceSetting    = "newDeviceSetting";

        /// <summary>
        /// The CVScanSettings_ and CVScanResult_ keys sit in one block.
        /// </summary>
        public const string CVScanSettings_ScanType         = "scanType";
        public const string CVScanSettings_Polarity         = "polarity";
        public const string CVScanSettings_Mode             = "mode";
        /// <summary>
        /// GasFlow has the text "gas".
        /// </summary>
        public const string CVScanSettings_GasFlow          = "gas";
        public const string CVScanSettings_OuterElectrodeTemp = "outerTemp";
        public const string CVScanSettings_InnerElectrodeTemp = "innerTemp";
        public const string CVScanSettings_CVStart          = "cvStart";
        /// <summary>
        /// CVStop has the text "cvEnd", not "cvStop".
        /// </summary>
        public const string CVScanSettings_CVStop           = "cvEnd";
        public const string CVScanSettings_CVStep           = "cvStep";
        /// <summary>
        /// "result" differs from MassCalDetails_Result only in case.
        /// </summary>
        public const string CVScanResult_Result             = "result";
        public const string CVScanResult_Mass               = "mass";
        public const string CVScanResult_PeakCV             = "peakCV";
        /// <summary>
        /// "FWHM" is all capitals, unlike the camel-case keys around it.
        /// </summary>
        public const string CVScanResult_FWHM               = "FWHM";
        public const string CVScanResult_PeakIntensity      = "peakIntensity";
        public const string CVScanResult_Comment            = "comment";
        public const string CVScanResult_Synced             = "synced";

        /// <summary>
        /// These keys contain capitals, spaces and punctuation such as "(Da.)", so they must be
        /// matched character for character.
        /// </summary>
        public const string MassCalDetails_Calibrant        = "Calibrant";
        public const string MassCalDetails_PeakWidth        = "Peak width (Da.)";
        public const string MassCalDetails_MassPosition     = "Mass Position (Da.)";
        public const string MassCalDetails_Result           = "Result";
        public const string MassCalDetails_Comments         = "Comments";
        #endregion
    }
}
