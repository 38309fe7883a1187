/*
 * Evaluates arithmetic written in full-width digits and ＋－×÷, and searches a string for the
 * longest window around a position whose value equals a target. parse_calc runs a per-character
 * state machine that builds alternating value and operator tokens. It then folds × and ÷ left to
 * right before applying ＋ and － in order, returning a Rational. find_calc slices candidate windows
 * with PositionRange and calls parse_calc on each, treating ParsingException and
 * DivideByZeroException as non-matches.
 */
using System;
using System.Collections.Generic;

namespace KazuPittan {
    // 変則的四則演算の制限

    // (1) 全角文字（＋－×÷）および全角数字
    // (2) ０で始まる数値は認めない
    // に抵触するためにこの解析プログラムにかけられない。

    // EBNF
    // Calc = Factor { ('+'|'-') Factor }; // (1)
    // Factor = Term { ('×'|'÷') Term };   // (2)
    // Term = ('+'|'-')? value             // (3)
    // 
    // アルゴリズム的な動作としてはNonzeroNumの場合には読み出した後に乗数符号を認めなくして、
    // そこから加減算を読んで括弧を作る。Zeroの場合には乗除算だけを括弧づけをする。
    public class EquationParser {
        /// <summary>
        /// Thrown for any input parse_calc rejects; find_calc catches it to skip a candidate
        /// window.
        /// </summary>
        public class ParsingException : Exception {
        }

        /// <summary>
        /// Records what the last consumed character was; AFTER_MULT doubles as the start state, so
        /// a unary sign is accepted only at the start or right after × or ÷.
        /// </summary>
        private enum FA_STATUSES {
            AFTER_MULT,
            AFTER_SIGN,
            AFTER_ZERO,
            AFTER_NONZERONUM,
            AFTER_ADD,
        }

        /// <summary>
        /// Returns the value of source or throws ParsingException; empty input and an expression
        /// with no binary operator, such as a lone number, are both rejected.
        /// </summary>
        public static Rational parse_calc(string source) {
            FA_STATUSES status = FA_STATUSES.AFTER_MULT;
            List<CalcComponent> tokens1 = new List<CalcComponent>();
            // 乗算のみのカッコづけを行い、primariesに値を、secondariesにオペレータ（＋－）を詰める。
            // 詰めに詰めて同じ評価をする。
            // (+2-3) はアルゴリズムとして弾く必要がある。
            // つまり、加減算を含まないことが評価範囲で保証されている必要がある。
            List<Rational> primaries = new List<Rational>();
            // Parallel to primaries: secondaries[k] is the operator between primaries[k] and
            // primaries[k+1], so it holds one fewer element.
            List<char> secondaries = new List<char>();
            int i, val;
            // Set by a unary ＋ or － and applied only to the next digit.
            int sign = 0;

            bool is_binary_terms = false;
            for (i = 0; i < source.Length; ++i) {
                switch (source[i]) {
                case '０':
                case '１':
                case '２':
                case '３':
                case '４':
                case '５':
                case '６':
                case '７':
                case '８':
                case '９':
                    switch (status) {
                    // Appending a digit extends the magnitude and keeps the sign, e.g. a token -1
                    // followed by ２ becomes (10*1+2)*-1 = -12; AFTER_ZERO has no case here, so a
                    // digit after a leading zero throws.
                    case FA_STATUSES.AFTER_NONZERONUM:
                        val = tokens1[tokens1.Count - 1].value();
                        tokens1[tokens1.Count - 1].replace((10 * Math.Abs(val) + source[i] - '０') * Math.Sign(val));
                        status = FA_STATUSES.AFTER_NONZERONUM;
                        break;
                    case FA_STATUSES.AFTER_SIGN:
                        tokens1.Add(CalcComponent.value(sign * (source[i] - '０')));
                        // The signed first digit becomes a new token; a zero here also blocks any
                        // further digits.
                        status = source[i] == '０' ? FA_STATUSES.AFTER_ZERO : FA_STATUSES.AFTER_NONZERONUM;
                        break;
                    case FA_STATUSES.AFTER_MULT:
                    case FA_STATUSES.AFTER_ADD:
                        tokens1.Add(CalcComponent.value((source[i] - '０')));
                        status = source[i] == '０' ? FA_STATUSES.AFTER_ZERO : FA_STATUSES.AFTER_NONZERONUM;
                        break;
                    default:
                        throw new ParsingException();
                    }
                    break;
                // After a number ＋ and － are binary operators; at the start or after × and ÷ they
                // are a unary sign; after a sign or another ＋ or － they throw.
                case '＋':
                case '－':
                    switch (status) {
                    case FA_STATUSES.AFTER_MULT:
                        sign = source[i] == '＋' ? 1 : -1;
                        status = FA_STATUSES.AFTER_SIGN;
                        break;
                    case FA_STATUSES.AFTER_ZERO:
                    case FA_STATUSES.AFTER_NONZERONUM:
                        tokens1.Add(CalcComponent.op(source[i]));
                        status = FA_STATUSES.AFTER_ADD;
                        is_binary_terms = true;
                        break;
                    default:
                        throw new ParsingException();
                    }
                    break;
                case '×':
                case '÷':
                    switch (status) {
                    case FA_STATUSES.AFTER_ZERO:
                    case FA_STATUSES.AFTER_NONZERONUM:
                        tokens1.Add(CalcComponent.op(source[i]));
                        status = FA_STATUSES.AFTER_MULT;
                        is_binary_terms = true;
                        break;
                    default:
                        throw new ParsingException();
                    }
                    break;
                default:
                    throw new ParsingException();
                }
            }
            // Input must end on a number, so a trailing operator or empty input is rejected.
            if (status != FA_STATUSES.AFTER_NONZERONUM && status != FA_STATUSES.AFTER_ZERO) {
                throw new ParsingException();
            }
            if (!is_binary_terms) {
                throw new ParsingException();
            }
            // Checks that tokens alternate value, operator, value and splits them into primaries
            // and secondaries; the scanner already produces this shape, so these throws are a
            // second check.
            i = 0;
            while (true) {
                if (!tokens1[i].is_value()) {
                    throw new ParsingException();
                }
                primaries.Add(new Rational(tokens1[i].value()));
                if (i >= tokens1.Count - 1) {
                    break;
                }
                if (tokens1[i + 1].is_value()) {
                    throw new ParsingException();
                }
                secondaries.Add(tokens1[i + 1].op());
                i += 2;
            }
            // 乗算除算の評価
            i = 0;
            // Collapses each × or ÷ into its left operand without advancing i, so chains fold left
            // to right while ＋ and － are stepped over; for １＋２×３÷４－５÷６ the primaries become 1,
            // 3/2, 5/6 with operators ＋ －.
            while (i < secondaries.Count) {
                switch (secondaries[i]) {
                case '×':
                    primaries[i] = primaries[i] * primaries[i + 1];
                    primaries.RemoveAt(i + 1);
                    secondaries.RemoveAt(i);
                    break;
                case '÷':
                    primaries[i] = primaries[i] / primaries[i + 1];
                    primaries.RemoveAt(i + 1);
                    secondaries.RemoveAt(i);
                    break;
                default:
                    i = i + 1;
                    break;
                }
            }

            // Only ＋ and － remain, applied left to right: 1 + 3/2 - 5/6 = 5/3 in the example
            // above.
            Rational result = primaries[0];
            // 加減算の評価（+と-以外あったら浄化処理をしていないのでエラーを返す）
            for (i = 0; i < secondaries.Count; ++i) {
                switch (secondaries[i]) {
                case '＋':
                    result += primaries[i + 1];
                    break;
                case '－':
                    result -= primaries[i + 1];
                    break;
                default:
                    throw new ParsingException();
                }
            }
            return result;
        }

        /// <summary>
        /// Inclusive index range b..e into a string; an empty range has e = b - 1.
        /// </summary>
        public class PositionRange {
            public int b, e;

            public PositionRange(int begin_pos, int end_pos) {
                b = begin_pos;
                e = end_pos;
            }

            public string slice_string(string buf) {
                return buf.Substring(b, e - b + 1);
            }

            public int length() {
                return e - b + 1;
            }

            /// <summary>
            /// Allows length zero (e = b - 1) but nothing shorter.
            /// </summary>
            public bool is_valid() {
                return b <= e + 1;
            }

            /// <summary>
            /// (0, -2) fails is_valid, marking a not-found result.
            /// </summary>
            public static PositionRange invalid_range() {
                return new PositionRange(0, -2);
            }

            /// <summary>
            /// True when the two inclusive ranges share at least one index.
            /// </summary>
            public bool overlap(PositionRange other) {
                return e >= other.b && !(other.e < b);
            }

            public bool included_by(PositionRange other) {
                return other.b <= b && !(e > other.e);
            }

            public bool includes(PositionRange other) {
                return b <= other.b && !(other.e > e);
            }

            public bool includes(int val) {
                return b <= val && !(val > e);
            }

            public override string ToString() {
                if (!is_valid()) return "(INVALID RANGE)";
                return string.Format("({0}..{1})", b, e);
            }
        }

        public static PositionRange find_calc(string source, int pos, int target) {
            return find_calc(source, pos, new Rational(target));
        }
        /// <summary>
        /// Tries windows from the whole string down to length 3, the shortest text holding a binary
        /// operator, and within each length from left to right; only windows covering pos are
        /// tried, and the first whose value equals target is returned. For １＋３＋４ with pos 2 and
        /// target 7, the whole string gives 8, １＋３＋ fails to parse, and ＋３＋４ gives 7, so (1..4) is
        /// returned.
        /// </summary>
        public static PositionRange find_calc(string source, int pos, Rational target) {
            int i, j;
            PositionRange result = PositionRange.invalid_range();
            for (i = source.Length; i >= 3; i--) {
                // The bounds keep the window inside source and covering pos: it starts no later
                // than pos and ends no earlier than pos.
                for (j = Util.max(0, pos - i + 1); j <= Util.min(pos, source.Length - i); j++) {
                    // The same result object is overwritten for every candidate and returned on a
                    // match.
                    result.b = j; result.e = j + i - 1;
                    try {
                        if (EquationParser.parse_calc(result.slice_string(source)) == target) { return result; }
                    } catch (ParsingException) {
                        continue;
                    } catch (DivideByZeroException) {
                        continue;
                    }
                }
            }
            return PositionRange.invalid_range();
        }

        /// <summary>
        /// Token holding either an operator character or an int value; it counts as a value when
        /// its operator is '\0'.
        /// </summary>
        private class CalcComponent {
            char _op;
            int _value;
            private CalcComponent(char val) {
                _op = val;
            }
            private CalcComponent(int val) {
                _value = val;
            }
            public static CalcComponent op(char val) {
                return new CalcComponent(val);
            }
            public static CalcComponent value(int val) {
                return new CalcComponent(val);
            }
            public bool is_value() {
                return _op == '\0';
            }
            public char op() {
                return _op;
            }
            public int value() {
                return _value;
            }
            public void replace(char val) {
                _op = val;
            }
            /// <summary>
            /// Turns the token into a value by clearing its operator.
            /// </summary>
            public void replace(int val) {
                _op = '\0'; _value = val;
            }
        }
    }
}
