/*
 * Runs sample evaluations and searches through the parser and passes each result, formatted with
 * the expected value, to a caller-supplied ResultReceiver. Inputs meant to be rejected are wrapped
 * in try blocks and reported as Error.
 */
using System;

namespace KazuPittan {
    public class EquationParserTest {
        public delegate void ResultReceiver(string buffer);

        private static string ShowExpectation(object a, object b) {
            return string.Format("{0} (Expects: {1})", a.ToString(), b.ToString());
        }

        public static void TestCalc(ResultReceiver rr) {
            rr.Invoke(ShowExpectation(EquationParser.parse_calc("１＋３＋４"), "８"));
            rr.Invoke(ShowExpectation(EquationParser.parse_calc("１×３×４"), "１２"));
            rr.Invoke(ShowExpectation(EquationParser.parse_calc("１＋２×３÷４－５÷６"), "５÷３"));
            rr.Invoke(ShowExpectation(EquationParser.parse_calc("－１＋２×３÷＋４－５÷６"), "－１÷３"));
            try {
                // Rejected because × directly follows ÷.
                rr.Invoke(ShowExpectation(EquationParser.parse_calc("－１＋２×３÷＋４－５÷×６"), "----"));
            } catch (Exception) {
                rr.Invoke("Error");
            }
            try {
                // Rejected because a unary sign may not follow ＋.
                rr.Invoke(ShowExpectation(EquationParser.parse_calc("－１＋２×３÷＋４＋－５÷×６"), "----"));
            } catch (Exception) {
                rr.Invoke("Error");
            }
        }

        public static void TestFind(ResultReceiver rr) {
            rr.Invoke(ShowExpectation(EquationParser.find_calc("１＋３＋４", 2, 7), "1..4"));
            rr.Invoke(ShowExpectation(EquationParser.find_calc("１＋３－４－０－０", 2, 4), "0..2"));
            // Expects that no window covering position 3 evaluates to 4.
            rr.Invoke(ShowExpectation(EquationParser.find_calc("１＋３－４－０－０", 3, 4), "invalid"));
            rr.Invoke(ShowExpectation(EquationParser.find_calc("１＋３－４－０－０", 5, 4), "4..8"));
            // Windows covering position 2 give -11, -12, -2 and 12, so none matches -8.
            rr.Invoke(ShowExpectation(EquationParser.find_calc("１－３×４", 2, -8), "invalid"));
        }
    }
}
