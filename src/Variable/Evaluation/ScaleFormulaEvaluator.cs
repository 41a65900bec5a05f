/*
 * Evaluates a scale formula against one numeric input with a single-pass recursive-descent parser
 * that computes values as it reads. There is no syntax tree, so each call parses the text again.
 * Evaluate builds a Parser from the formula and the input, runs Parse, and rejects NaN or infinite
 * results. TryValidate runs the same parser with input 0 and turns any exception into an error
 * message. Precedence from loosest to tightest is addition and subtraction, multiplication and
 * division, right-associative power, unary signs, then numbers, names, calls and parentheses.
 * Every alias of the input variable reads the same value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace BRAVANIA.Variable.Evaluation;

public static class ScaleFormulaEvaluator
{
    /// <summary>
    /// Runs the formula with rawValue as its input, so any input alias in the text reads rawValue.
    /// </summary>
    public static double EvaluateForward(string formula, double rawValue)
    {
        return Evaluate(formula, rawValue);
    }

    /// <summary>
    /// Follows the same path as EvaluateForward: the formula text alone decides the mapping, and
    /// engValue becomes its input.
    /// </summary>
    public static double EvaluateInverse(string formula, double engValue)
    {
        return Evaluate(formula, engValue);
    }

    public static double Evaluate(string formula, double input)
    {
        // A null or blank formula means identity: an input of 5.0 comes back as 5.0.
        if (string.IsNullOrWhiteSpace(formula))
        {
            return input;
        }

        var parser = new Parser(formula, input);
        var result = parser.Parse();
        // Parse returns NaN and infinities without complaint, so this check is where "1/x" with
        // input 0 or "sqrt(-1)" fails. It raises InvalidOperationException, unlike the
        // FormatException used for syntax errors.
        if (double.IsNaN(result) || double.IsInfinity(result))
        {
            throw new InvalidOperationException("Formula result is not finite.");
        }

        return result;
    }

    /// <summary>
    /// Checks syntax, names and argument counts by parsing with input 0, and returns true with a
    /// null error for blank text. Because it calls Parse rather than Evaluate, a formula that is
    /// non-finite only at 0, such as "1/x", still validates.
    /// </summary>
    public static bool TryValidate(string? formula, out string? error)
    {
        error = null;
        if (string.IsNullOrWhiteSpace(formula))
        {
            return true;
        }

        try
        {
            var parser = new Parser(formula, 0d);
            _ = parser.Parse();
            return true;
        }
        catch (Exception ex)
        {
            error = ex.Message;
            return false;
        }
    }

    /// <summary>
    /// Holds the formula text, the input value and a cursor. Each parse method starts at _position,
    /// consumes its own part and leaves the cursor just after it, so one instance serves one Parse
    /// call.
    /// </summary>
    private sealed class Parser
    {
        private readonly string _text;
        private readonly double _input;
        private int _position;

        public Parser(string text, double input)
        {
            _text = text;
            _input = input;
        }

        /// <summary>
        /// Any text left after the top-level expression, as in "2 3", raises an error instead of
        /// being ignored.
        /// </summary>
        public double Parse()
        {
            var value = ParseAddSubtract();
            SkipWhiteSpace();
            if (!IsEnd)
            {
                throw CreateFormatException("Unexpected token.");
            }

            return value;
        }

        private bool IsEnd => _position >= _text.Length;

        /// <summary>
        /// Returning '\0' past the end lets TryConsume and the character tests simply fail, with no
        /// separate bounds checks.
        /// </summary>
        private char Current => IsEnd ? '\0' : _text[_position];

        /// <summary>
        /// The loop makes these operators left-associative: "10 - 3 - 2" gives (10-3)-2 = 5.
        /// </summary>
        private double ParseAddSubtract()
        {
            var value = ParseMultiplyDivide();
            while (true)
            {
                SkipWhiteSpace();
                if (TryConsume('+'))
                {
                    value += ParseMultiplyDivide();
                    continue;
                }

                if (TryConsume('-'))
                {
                    value -= ParseMultiplyDivide();
                    continue;
                }

                break;
            }

            return value;
        }

        /// <summary>
        /// Also left-associative: "8 / 4 / 2" gives 1. Division by zero yields an infinity here,
        /// which only Evaluate rejects.
        /// </summary>
        private double ParseMultiplyDivide()
        {
            var value = ParsePower();
            while (true)
            {
                SkipWhiteSpace();
                if (TryConsume('*'))
                {
                    value *= ParsePower();
                    continue;
                }

                if (TryConsume('/'))
                {
                    value /= ParsePower();
                    continue;
                }

                break;
            }

            return value;
        }

        /// <summary>
        /// The right operand recurses into ParsePower, so power is right-associative: "2^3^2" = 2^9
        /// = 512. The left operand comes from ParseUnary, so "-2^2" is (-2)^2 = 4.
        /// </summary>
        private double ParsePower()
        {
            var value = ParseUnary();
            SkipWhiteSpace();
            if (TryConsume('^'))
            {
                value = Math.Pow(value, ParsePower());
            }

            return value;
        }

        /// <summary>
        /// Signs may repeat, each applied by recursion: "--3" gives 3 and "+-3" gives -3.
        /// </summary>
        private double ParseUnary()
        {
            SkipWhiteSpace();
            if (TryConsume('+'))
            {
                return ParseUnary();
            }

            if (TryConsume('-'))
            {
                return -ParseUnary();
            }

            return ParsePrimary();
        }

        private double ParsePrimary()
        {
            SkipWhiteSpace();
            if (TryConsume('('))
            {
                var value = ParseAddSubtract();
                SkipWhiteSpace();
                if (!TryConsume(')'))
                {
                    throw CreateFormatException("Missing closing parenthesis.");
                }

                return value;
            }

            // A digit or '.' starts a number, and a letter or '_' starts a name, so no name can
            // begin with a digit.
            if (char.IsDigit(Current) || Current == '.')
            {
                return ParseNumber();
            }

            if (char.IsLetter(Current) || Current == '_')
            {
                return ParseIdentifierOrFunction();
            }

            // Reached on an unexpected character or at the end of the text, as in "2+" or the
            // empty argument in "max(1,)".
            throw CreateFormatException("Expected number, variable, function, or parenthesis.");
        }

        /// <summary>
        /// Scans greedily over digits and dots, so "1.2.3" becomes one token and fails as an
        /// invalid number.
        /// </summary>
        private double ParseNumber()
        {
            var start = _position;
            while (!IsEnd && (char.IsDigit(Current) || Current == '.'))
            {
                _position++;
            }

            // An 'e' right after a number is always read as an exponent: "2e3" is 2000, while "2e"
            // fails to parse and is not read as 2 times the constant e.
            if (!IsEnd && (Current == 'e' || Current == 'E'))
            {
                _position++;
                if (!IsEnd && (Current == '+' || Current == '-'))
                {
                    _position++;
                }

                while (!IsEnd && char.IsDigit(Current))
                {
                    _position++;
                }
            }

            var token = _text[start.._position];
            // The invariant culture keeps '.' as the decimal separator whatever the machine's
            // locale.
            if (!double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
            {
                throw CreateFormatException("Invalid number.");
            }

            return value;
        }

        /// <summary>
        /// A name followed by '(', with spaces allowed between, is a call; otherwise it is a
        /// variable. Arguments are full expressions separated by commas, and "f()" yields an empty
        /// list.
        /// </summary>
        private double ParseIdentifierOrFunction()
        {
            var name = ParseIdentifier();
            SkipWhiteSpace();
            if (!TryConsume('('))
            {
                return ResolveVariable(name);
            }

            var args = new List<double>();
            SkipWhiteSpace();
            if (!TryConsume(')'))
            {
                while (true)
                {
                    // Arguments are evaluated before the function name is checked, so an unknown
                    // function is reported only after its arguments parse.
                    args.Add(ParseAddSubtract());
                    SkipWhiteSpace();
                    if (TryConsume(')'))
                    {
                        break;
                    }

                    if (TryConsume(','))
                    {
                        continue;
                    }

                    throw CreateFormatException("Expected comma or closing parenthesis.");
                }
            }

            return InvokeFunction(name, args);
        }

        private string ParseIdentifier()
        {
            var start = _position;
            // Dots count as part of the name, so "Math.Sqrt" is read as one identifier and
            // NormalizeName then strips its prefix.
            while (!IsEnd && (char.IsLetterOrDigit(Current) || Current == '_' || Current == '.'))
            {
                _position++;
            }

            return _text[start.._position];
        }

        private double ResolveVariable(string name)
        {
            var normalized = NormalizeName(name);
            // Names are matched after lowercasing and prefix removal, so "PI", "Math.PI" and "pi"
            // all give the same constant.
            return normalized switch
            {
                "raw" or "ai" or "pv" or "x" => _input,
                "eng" or "sp" or "y" => _input,
                "input" or "value" or "v" => _input,
                "pi" => Math.PI,
                "e" => Math.E,
                _ => throw CreateFormatException($"Unknown variable '{name}'.")
            };
        }

        private double InvokeFunction(string name, IReadOnlyList<double> args)
        {
            var normalized = NormalizeName(name);
            // log is the natural logarithm, like ln, and log10 is base 10. Domain errors such as
            // ln(-1) or asin(2) yield NaN or infinities, which Evaluate rejects. clamp(v, lo, hi)
            // computes min(max(v, lo), hi), so clamp(5, 0, 3) = 3, and when lo > hi the result is
            // hi.
            return normalized switch
            {
                "abs" => RequireArgCount(name, args, 1, a => Math.Abs(a[0])),
                "sqrt" => RequireArgCount(name, args, 1, a => Math.Sqrt(a[0])),
                "ln" => RequireArgCount(name, args, 1, a => Math.Log(a[0])),
                "log" => RequireArgCount(name, args, 1, a => Math.Log(a[0])),
                "log10" => RequireArgCount(name, args, 1, a => Math.Log10(a[0])),
                "exp" => RequireArgCount(name, args, 1, a => Math.Exp(a[0])),
                "pow" => RequireArgCount(name, args, 2, a => Math.Pow(a[0], a[1])),
                "round" => InvokeRound(name, args),
                "floor" => RequireArgCount(name, args, 1, a => Math.Floor(a[0])),
                "ceil" or "ceiling" => RequireArgCount(name, args, 1, a => Math.Ceiling(a[0])),
                "min" => RequireAtLeastOneArg(name, args, a => a.Min()),
                "max" => RequireAtLeastOneArg(name, args, a => a.Max()),
                "clamp" => RequireArgCount(name, args, 3, a => Math.Min(Math.Max(a[0], a[1]), a[2])),
                "sin" => RequireArgCount(name, args, 1, a => Math.Sin(a[0])),
                "cos" => RequireArgCount(name, args, 1, a => Math.Cos(a[0])),
                "tan" => RequireArgCount(name, args, 1, a => Math.Tan(a[0])),
                "asin" => RequireArgCount(name, args, 1, a => Math.Asin(a[0])),
                "acos" => RequireArgCount(name, args, 1, a => Math.Acos(a[0])),
                "atan" => RequireArgCount(name, args, 1, a => Math.Atan(a[0])),
                "atan2" => RequireArgCount(name, args, 2, a => Math.Atan2(a[0], a[1])),
                _ => throw CreateFormatException($"Unknown function '{name}'.")
            };
        }

        private double InvokeRound(string name, IReadOnlyList<double> args)
        {
            // Math.Round rounds halves to even by default: round(2.5) = 2 and round(3.5) = 4.
            if (args.Count == 1)
            {
                return Math.Round(args[0]);
            }

            if (args.Count == 2)
            {
                // The digit count is truncated to an int, so round(3.14159, 2.9) uses 2 digits and
                // gives 3.14.
                return Math.Round(args[0], (int)args[1]);
            }

            throw CreateFormatException($"Function '{name}' expects 1 or 2 arguments.");
        }

        private double RequireArgCount(string name, IReadOnlyList<double> args, int count, Func<IReadOnlyList<double>, double> invoke)
        {
            if (args.Count != count)
            {
                throw CreateFormatException($"Function '{name}' expects {count} arguments.");
            }

            return invoke(args);
        }

        private double RequireAtLeastOneArg(string name, IReadOnlyList<double> args, Func<IReadOnlyList<double>, double> invoke)
        {
            if (args.Count == 0)
            {
                throw CreateFormatException($"Function '{name}' expects at least 1 argument.");
            }

            return invoke(args);
        }

        private static string NormalizeName(string name)
        {
            // Lowercases before testing the prefix, so "Math.", "MATH." and "math." are all
            // removed once.
            var normalized = name.Trim().ToLowerInvariant();
            return normalized.StartsWith("math.", StringComparison.Ordinal)
                ? normalized["math.".Length..]
                : normalized;
        }

        private bool TryConsume(char value)
        {
            if (Current != value)
            {
                return false;
            }

            _position++;
            return true;
        }

        private void SkipWhiteSpace()
        {
            while (!IsEnd && char.IsWhiteSpace(Current))
            {
                _position++;
            }
        }

        private FormatException CreateFormatException(string message)
        {
            // The message carries the cursor position and the whole formula, showing where parsing
            // stopped.
            return new FormatException($"{message} Position={_position}, Formula='{_text}'.");
        }
    }
}
