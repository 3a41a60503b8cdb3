/*
 * Holds a style string and a symbol string, set by its constructor.
 */
using System;

namespace FDO_Com
{
    public class Hatch
    {
        public String style, symbol;
        public Hatch(String style, String symbol)
        {
            this.style = style;
            this.symbol = symbol;
        }

    }
}
