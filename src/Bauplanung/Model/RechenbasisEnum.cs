/*
 * Lists five calculation bases, with Standard as the default zero value.
 */
namespace Bauplanung.Model
{
  public enum RechenbasisEnum
  {
    Standard,
    Gesamtprojekt_F3,
    AnfangEndeRohbau_F0,
    NurRohbau_F1,
    RohbauBisEndeInnenAusbau_F2,
  }
}
