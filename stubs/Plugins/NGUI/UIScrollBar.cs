// Stand-in for NGUI's UIScrollBar: a progress bar whose value is the scrolled place (0 to 1); it adds nothing the game uses.
public class UIScrollBar : UIProgressBar
{
}
