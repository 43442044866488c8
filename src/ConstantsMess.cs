/// <summary>
/// Static player-facing message texts for shop quantity and money errors, equipment penalties and
/// lost connection; MessLostInternet begins with a space and a lowercase word, so it reads as the
/// tail of a sentence joined after other text.
/// </summary>
public class ConstantsMess
{
    public static string MessErrorCountItem = "Oops! Something is wrong! Check the quantity of the items you are trying to buy!!!";
    public static string MessNotEnoughMoney = "You have enough money! Check your bag, you may have dropped them?";
    public static string MessPenalty = "You are wearing equipment that does not match your class or allowed grade. Your characteristics are reduced by a penalty.";
    public static string MessPenaltyTitle = "Impose a penalty!";
    public static string MessLostInternetTitle = "Internet Connection!";
    public static string MessLostInternet = " lost Internet connection, check the device settings and try again!";
}
