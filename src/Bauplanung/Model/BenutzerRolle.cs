/*
 * Declares four user roles as an enum with default values zero to three.
 */
namespace Bauplanung.Model
{
  public enum BenutzerRolle
  {
    Projektleiter,
    Polier,
    Admin,
    Gaeste,
  }
}
