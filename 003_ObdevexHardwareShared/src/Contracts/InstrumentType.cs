/*
 * Enumerates the supported instrument models; each member's attribute names a resource key whose
 * localized text is its description.
 */
using ObdeVex.Common.Tools;
using ObdeVex.I18nResources.Properties;

namespace Obdevex.Hardware.Shared.Contracts
{
  public enum InstrumentType
  {
    [LocalizedDescription("Anova", typeof(Resources))]
    Anova,
    [LocalizedDescription("ModelONE", typeof(Resources))]
    ModelOne,
    [LocalizedDescription("Otosure", typeof(Resources))]
    Otosure,
    [LocalizedDescription("Audiometer_270_plus", typeof(Resources))]
    TwoSeventyPlus,
    [LocalizedDescription("Audiometer_260", typeof(Resources))]
    TwoSixty,
    [LocalizedDescription("Audiometer_270", typeof(Resources))]
    TwoSeventy,
    [LocalizedDescription("Audiometer_116_170_240_PC850", typeof(Resources))]
    OneSixteenOrOneSeventyOrTwoFourtyOrPCEightFifty,
    [LocalizedDescription("Tympanometer", typeof(Resources))]
    Tympanometer,
    /// <summary>
    /// No values are assigned, so members number 0 to 8 in declaration order and reordering changes
    /// them.
    /// </summary>
    [LocalizedDescription("None", typeof(Resources))]
    None
  }
}
