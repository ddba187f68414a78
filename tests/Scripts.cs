namespace VelvoLia.Tests
{
    /// <summary>What a cashier types for each sale: the button, the dialog answers in order.</summary>
    public static class Scripts
    {
        public const string Phone = "+79161234567";

        public const string BingoCoupon = "button Лотерея\n0\n0\n1010102000001\n" + Phone + "\n";

        public const string BingoPaperTicket = "button Лотерея\n0\n1\n1010103000001\n" + Phone + "\n";

        /// <summary>The first e-ticket offered, confirmed.</summary>
        public const string BingoETicket = "button Лотерея\n0\n2\n0\n0\ny\n" + Phone + "\n";

        public const string NumericCoupon = "button Лотерея\n1\n0\n2020202000001\n" + Phone + "\n";

        /// <summary>Main numbers 1 to 5 typed, then additional number 3; each entry closed by cancel and "keep".</summary>
        public const string NumericTyped = "button Лотерея\n1\n1\n0\nn\n1\n2\n3\n4\n5\n\nn\n3\n\nn\ny\n" + Phone + "\n";

        public const string InstantSale = "button Лотерея\n2\n0\n3030303000001\n";

        public static string InstantCheck(string ticket, string code) => $"button Лотерея\n2\n1\n{ticket}\n{code}\n";

        public static string Payout(string ticket) => $"menu Регистрация выплаты по билету\n{ticket}\n";
    }
}
