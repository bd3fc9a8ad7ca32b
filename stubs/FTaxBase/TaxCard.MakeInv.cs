/*
 * Stand-in for the tax-control device members that the MakeInv library (001) calls and no other
 * part did, written for this project; the card is the same file TaxCard.xml (TaxCard.cs):
 * - CTaxCardType: the kinds of device the platform's card factory is told to open, by number; the
 *   stand-in has one card, whatever the number.
 * - GetCardClock(out clock, type): the card's clock, as TaxClock.
 * - GetExtandParams(name): the card's extended parameter of that name, the card attribute of that
 *   name (empty when it has none).
 */
using System;

namespace Alritec.FTaxBase
{
    public enum CTaxCardType
    {
    }

    public partial class TaxCard
    {
        public void GetCardClock(out DateTime clock, int type)
        {
            clock = TaxClock;
        }

        public string GetExtandParams(string name) => Attribute(name, "");
    }
}
