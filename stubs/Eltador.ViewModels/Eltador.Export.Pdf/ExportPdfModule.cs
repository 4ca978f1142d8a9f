// Stand-in for the maker's PDF export library (Windows): its registrations (none are used here).
using Autofac;

namespace Eltador.Export.Pdf;

public class ExportPdfModule : Module;
