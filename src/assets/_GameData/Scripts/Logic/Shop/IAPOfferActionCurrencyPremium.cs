/*
 * Sets up a consumable premium-currency offer action. It reads a positive whole-number amount from
 * the offer's value string and reports that amount as the number of consumables.
 */
using UnityEngine;

[IAPOfferActionNameAttribute("CurrencyPremium")]
public class IAPOfferActionCurrencyPremium : IAPOfferActionConsumable
{
    [SerializeField]
    int m_amount;

    //-------------------------------------------------------
    public IAPOfferActionCurrencyPremium() { }

    //-------------------------------------------------------
    public override bool initialize(string val)
    {
        int value = 0;

        // Returns false and logs a warning for text that is not a number and for zero or negative
        // amounts, such as "0" or "abc". In that case m_amount keeps whatever it held before.
        if (!int.TryParse(val, out value) || value <= 0)
        {
            Debug.LogWarning(this.name + " was given an invalid value: " + val);
            return false;
        }

        m_amount = value;
        return true;

    }


    //-------------------------------------------------------
    public override void unlock_from_purchase()
    {
        if (m_amount <= 0)
        {
            return;
        }
    }

    //-------------------------------------------------------
    public override int get_num_consumables()
    {
        return m_amount;
    }
}
