// Stand-in for the Telerik diagram control: maps the Telerik XAML namespace to the stand-in's control.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
