// Stand-in for the maker's UI library: the feedback window.
namespace Eltador.Views;

public class FeedbackWindow() : TextWindow("Feedback");
