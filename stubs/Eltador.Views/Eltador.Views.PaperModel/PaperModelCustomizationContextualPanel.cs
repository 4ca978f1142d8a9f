// Stand-in for the maker's UI library: the paper-model styling bar.
namespace Eltador.Views.PaperModel;

public class PaperModelCustomizationContextualPanel() : TitledPanel("Paper model customization");
