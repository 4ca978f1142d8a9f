// Stand-in for the maker's spreadsheet export library (Windows): its registrations (none are used here).
using Autofac;

namespace Eltador.Export.Xlsx;

public class ExportXlsxModule : Module;
