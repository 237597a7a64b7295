/*
 * Declares seven internal enums, each numbering four members 1 to 4; six of them share pinpad as 1
 * and com as 4, and differ only in members 2 and 3.
 */
namespace PinpadServices {
    enum pax {
        pinpad = 1,
        PAX_Device = 2,
        PAX = 3,
        com = 4
    }
    enum Telium {
        pinpad = 1,
        Ingenico = 2,
        Telium = 3,
        com = 4
    }
    enum sunyard {
        pinpad = 1,
        SUNYARD_Device = 2,
        SUNYARD = 3,
        com = 4
    }
    enum Vf520 {
        pinpad = 1,
        verifone = 2,
        vx520 = 3,
        com = 4
    }
    enum Vf805 {
        pinpad = 1,
        verifone = 2,
        vx805 = 3,
        com = 4
    }
    enum AF60S {
        pinpad = 1,
        AF60S_Device = 2,
        AF60S = 3,
        com = 4
    }

    /// <summary>
    /// Unlike the six enums above, it has neither a pinpad nor a com member.
    /// </summary>
    enum PeriSvc {
        svc = 1,
        perisvc = 2,
        dll = 3,
        win = 4
    }
}
