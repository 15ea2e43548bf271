using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Melmelix.Model;

namespace Bauplanung.Model
{
  [Table("Tagesbericht")]
  public class Tagesbericht : ModelBase
  {

    public DateTime Datum { get; set; }

    public string Bemerkung { get; set; }

    public string TemperaturFrueh { get; set; }
    public string TemperaturMittag { get; set; }
    public string TemperaturAbend { get; set; }

    public string WindFrueh { get; set; }
    public string WindMittag { get; set; }
    public string WindAbend { get; set; }

    public string NiederschlagFrueh { get; set; }
    public string NiederschlagMittag { get; set; }
    public string NiederschlagAbend { get; set; }

    public double AufwandProduktivSumme { get; set; }
    public double AufwandProduktivSummeSeitBeginn { get; set; }
    public double AufwandNichtProduktivSumme { get; set; }
    public double AufwandNichtProduktivSummeSeitBeginn { get; set; }

    public Projekt Projekt { get; set; }

    public List<PersonalTagesbericht> PersonalNichtProduktiv(DBContext context)
    {
      return context.PersonalTagesberichte.Where(c => c.Tagesbericht.ID == this.ID && c.IstProduktiv == false).ToList();
    }

    public List<PersonalTagesbericht> PersonalNichtProduktivLetzterBericht(DBContext context)
    {
      var letzterTagesbericht = context.Tagesberichte.Where(c => c.Datum < this.Datum).OrderByDescending(c => c.Datum).First();

      return context.PersonalTagesberichte
        .Where(c => c.IstProduktiv == false && c.Tagesbericht.ID == letzterTagesbericht.ID)
        .ToList();
    }

    public List<PersonalTagesbericht> PersonalProduktiv(DBContext context)
    {
      return context.PersonalTagesberichte.Where(c => c.Tagesbericht.ID == this.ID && c.IstProduktiv == true).ToList();
    }

    public List<PersonalTagesbericht> PersonalProduktivLetzterBericht(DBContext context)
    {
      var letzterTagesbericht = context.Tagesberichte.Where(c => c.Datum < this.Datum).OrderByDescending(c => c.Datum).First();

      return context.PersonalTagesberichte
        .Where(c => c.IstProduktiv == true && c.Tagesbericht.ID == letzterTagesbericht.ID)
        .ToList();
    }
  }
}
