/*
 * Evaluates a style function call, a name plus argument expressions, into whichever typed style
 * value the caller asks for. TryGetValue picks a parser by the requested type. Each parser checks
 * the function name and the argument count, then asks each argument to evaluate itself, in the
 * same environment, as the type it needs. That lets nested values resolve recursively, such as a
 * colour inside a gradient. A bare name with no arguments also works as a keyword, read as a
 * string, boolean or enum member when no style type matches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using System.Web;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;


namespace Elteno.Dxp.Framework.Styles
{
    [ImmutableObject(true)]
    internal sealed class FunctionCallExpression : StyleExpression
    {
        /// <summary>
        /// Argument expressions in call order; every parser reads them by position, so their order
        /// decides their meaning.
        /// </summary>
        readonly ImmutableList<StyleExpression> arguments;
        readonly string functionName;

        public FunctionCallExpression(string functionName, IEnumerable<StyleExpression> arguments)
        {
            // Both inputs are checked here, so no later code has to handle a null name or a null
            // argument list.
            Robustness.ValidateArgumentNotNull("functionName", functionName);
            Robustness.ValidateArgumentNotNull("arguments", arguments);

            this.functionName = functionName;
            this.arguments = new ImmutableList<StyleExpression>(arguments);
        }

        public ImmutableList<StyleExpression> Arguments
        {
            get { return arguments; }
        }

        public string FunctionName
        {
            get { return functionName; }
        }

        /// <summary>
        /// Style types are tried first, and for each of them the parser's answer is final, with no
        /// fallback to the keyword rules below. value stays null whenever false is returned.
        /// </summary>
        public override bool TryGetValue<T>(StyleExpressionEnvironment environment, out object value)
        {
            value = null;

            if (typeof(T) == typeof(ColorInfo))
            {
                return TryGetColor(environment, out value);
            }
            if (typeof(T) == typeof(Paint))
            {
                return TryGetPaint(environment, out value);
            }
            if (typeof(T) == typeof(ColorInfoPalette))
            {
                return TryGetColorPalette(environment, out value);
            }
            if (typeof(T) == typeof(BackgroundImage))
            {
                return TryGetBackgroundImage(environment, out value);
            }
            if (typeof(T) == typeof(BackgroundRepeat))
            {
                return TryGetBackgroundRepeat(environment, out value);
            }
            if (typeof(T) == typeof(BackgroundSize))
            {
                return TryGetBackgroundSize(environment, out value);
            }
            if (typeof(T) == typeof(LineHeight))
            {
                return TryGetLineHeight(environment, out value);
            }
            if (typeof(T) == typeof(BorderRadius))
            {
                return TryGetBorderRadius(environment, out value);
            }
            if (typeof(T) == typeof(BoxShadow))
            {
                return TryGetBoxShadow(environment, out value);
            }
            if (typeof(T) == typeof(Textorientation))
            {
                return TryGetTextOrientation(environment, out value);
            }

            // Keyword reading applies only to a bare name; a call such as foo(1) yields no string,
            // bool or enum.
            if (arguments.Count > 0)
                return false;

            // Examples: a bare true reads as bool true, and a bare left reads as an enum member
            // named Left, matched in any letter case; other requested types fail.
            var lookForType = typeof(T);
            if (lookForType == typeof(string))
            {
                // Any bare name is accepted as a string, so a string request without arguments
                // never fails.
                value = functionName;
                return true;
            }
            else if (lookForType == typeof(bool) && Boolean.TryParse(FunctionName, out var result))
            {
                value = result;
                return true;
            }
            else if (lookForType.IsEnum)
            {
                // The name is checked first because Enum.Parse throws on an unknown name and would
                // also accept numeric text; both the check and the parse ignore case.
                if (Enum.GetNames(lookForType).Any(name => name.Equals(functionName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    value = Enum.Parse(lookForType, functionName, ignoreCase: true);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Accepts a bare colour keyword, looked up in lower case so that Red and RED resolve
        /// alike. It also accepts the functional forms rgb, rgba, hsl and hsla with exactly three
        /// or four arguments. A wrong count or any failing argument moves on to the next form and
        /// finally returns false.
        /// </summary>
        bool TryGetColor(StyleExpressionEnvironment environment, out object value)
        {
            value = null;
            ColorInfo color;

            if (arguments.Count == 0)
            {
                // transparent is matched before the known-colour table and gives
                // ColorInfo.Transparent.
                if (functionName.Equals("transparent", StringComparison.OrdinalIgnoreCase))
                {
                    value = ColorInfo.Transparent;
                    return true;
                }

                if (ColorInfo.KnownColors.TryGetValue(functionName.ToLowerInvariant(), out color))
                {
                    value = color;
                    return true;
                }
            }

            int red;
            int green;
            int blue;
            // Example: rgb(255, 128, 0) yields ColorInfo(255, 128, 0); each channel must evaluate
            // as int, and how fractional input converts is up to the argument expression.
            if ("rgb".Equals(functionName, StringComparison.OrdinalIgnoreCase) && this.arguments.Count == 3 &&
                arguments[0].TryGetValue(environment, out red) &&
                arguments[1].TryGetValue(environment, out green) &&
                arguments[2].TryGetValue(environment, out blue))
            {
                value = new ColorInfo(red, green, blue);
                return true;
            }

            int red2;
            int green2;
            int blue2;
            float opacity;
            // rgba reads the three channels as int and the opacity as float.
            if ("rgba".Equals(functionName, StringComparison.OrdinalIgnoreCase) && this.arguments.Count == 4 &&
                arguments[0].TryGetValue(environment, out red2) &&
                arguments[1].TryGetValue(environment, out green2) &&
                arguments[2].TryGetValue(environment, out blue2) &&
                arguments[3].TryGetValue(environment, out opacity))
            {
                value = new ColorInfo(red2, green2, blue2, opacity);
                return true;
            }

            float hue;
            float saturation;
            float lightness;
            // hsl reads all three parts as float and converts them through ColorInfo.FromHsl; hsla
            // below adds an opacity the same way.
            if ("hsl".Equals(functionName, StringComparison.OrdinalIgnoreCase) && this.arguments.Count == 3 &&
                arguments[0].TryGetValue(environment, out hue) &&
                arguments[1].TryGetValue(environment, out saturation) &&
                arguments[2].TryGetValue(environment, out lightness))
            {
                value = ColorInfo.FromHsl(hue, saturation, lightness);
                return true;
            }

            float hue2;
            float saturation2;
            float lightness2;
            float opacity2;
            if ("hsla".Equals(functionName, StringComparison.OrdinalIgnoreCase) && this.arguments.Count == 4 &&
                arguments[0].TryGetValue(environment, out hue2) &&
                arguments[1].TryGetValue(environment, out saturation2) &&
                arguments[2].TryGetValue(environment, out lightness2) &&
                arguments[3].TryGetValue(environment, out opacity2))
            {
                value = ColorInfo.FromHsla(hue2, saturation2, lightness2, opacity2);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The none and currentColor keywords are matched by name alone, ignoring any arguments and
        /// letter case. Anything else must evaluate as a colour through TryGetColor, which is then
        /// wrapped in a Paint.
        /// </summary>
        bool TryGetPaint(StyleExpressionEnvironment environment, out object value)
        {
            value = null;
            if (functionName.Equals("none", StringComparison.OrdinalIgnoreCase))
            {
                value = Paint.None;
                return true;
            }

            if (functionName.Equals("currentColor", StringComparison.OrdinalIgnoreCase))
            {
                value = Paint.CurrentColor;
                return true;
            }

            if (TryGetColor(environment, out var colorObj))
            {
                value = new Paint((ColorInfo)colorObj);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Colours are collected only for a call named exactly palette, compared ordinally and so
        /// case-sensitively. Each argument must evaluate as ColorInfo, in order, and the first one
        /// that fails makes the whole palette fail.
        /// </summary>
        bool TryGetColorPalette(StyleExpressionEnvironment environment, out object value)
        {
            value = null;
            var colors = new List<ColorInfo>();
            if ("palette".EqualsOrdinal(functionName))
            {
                foreach (var expression in arguments)
                {
                    if (!expression.TryGetValue(environment, out ColorInfo color))
                    {
                        return false;
                    }
                    colors.Add(color);
                }
            }

            value = new ColorInfoPalette(colors);

            return true;
        }

        /// <summary>
        /// Three image forms are accepted: none by name, linear-gradient with a direction, start
        /// colour and end colour, and url with one string argument. Names compare ignoring case,
        /// and argument counts must match exactly.
        /// </summary>
        bool TryGetBackgroundImage(StyleExpressionEnvironment environment, out object value)
        {
            value = null;

            if (functionName.Equals("none", StringComparison.OrdinalIgnoreCase))
            {
                value = new BackgroundImageNone();
                return true;
            }

            if (arguments.Count == 3 &&
                "linear-gradient".Equals(functionName, StringComparison.OrdinalIgnoreCase) &&
                arguments[0].TryGetValue(environment, out GradientDirection gradientDirection) &&
                arguments[1].TryGetValue(environment, out ColorInfo fromColor) &&
                arguments[2].TryGetValue(environment, out ColorInfo toColor))
            {
                value = new LinearGradient(gradientDirection, fromColor, toColor);
                return true;
            }

            if (arguments.Count == 1 &&
                "url".Equals(functionName, StringComparison.OrdinalIgnoreCase) &&
                arguments[0].TryGetValue(environment, out string urlValue))
            {
                value = new BackgroundImageUrl(urlValue);
                return true;
            }

            return false;
        }

        /// <summary>
        /// none is matched by name. Otherwise box-shadow needs five arguments, four integer lengths
        /// and then a colour, or six, where a keyword from insetKeywords is added at the start or
        /// at the end.
        /// </summary>
        bool TryGetBoxShadow(StyleExpressionEnvironment environment, out object value)
        {
            value = null;
            if (functionName.Equals("none", StringComparison.OrdinalIgnoreCase))
            {
                value = BoxShadow.None;
                return true;
            }

            if (arguments.Count == 5 &&
                "box-shadow".Equals(functionName, StringComparison.OrdinalIgnoreCase) &&
                arguments[0].TryGetValue(environment, out int offetX) &&
                arguments[1].TryGetValue(environment, out int offsetY) &&
                arguments[2].TryGetValue(environment, out int blurRadius) &&
                arguments[3].TryGetValue(environment, out int spreadRadius) &&
                arguments[4].TryGetValue(environment, out ColorInfo color))
            {
                value = new BoxShadow(offetX, offsetY, blurRadius, spreadRadius, color);
                return true;
            }

            if (arguments.Count == 6 &&
                "box-shadow".Equals(functionName, StringComparison.OrdinalIgnoreCase))
            {
                // index is the position of the first length: 1 when the keyword leads, 0 when it
                // trails. Example: box-shadow(inset, 2, 2, 4, 0, c) reads the lengths from
                // arguments 1 to 4 and the colour c from argument 5.
                int index = 0;
                string inset = null;
                var insetKeywords = new[] { "inset", "initial", "inherit" };

                // Keywords are compared case-sensitively, and the leading position is tried before
                // the trailing one.
                if (arguments[0].TryGetValue(environment, out inset) && insetKeywords.Contains(inset)) index = 1;
                else if (arguments[5].TryGetValue(environment, out inset) && insetKeywords.Contains(inset)) index = 0;

                // The keyword text that was found is handed to BoxShadow as its last constructor
                // argument.
                if (inset != null &&
                    arguments[index + 0].TryGetValue(environment, out int offetX2) &&
                    arguments[index + 1].TryGetValue(environment, out int offsetY2) &&
                    arguments[index + 2].TryGetValue(environment, out int blurRadius2) &&
                    arguments[index + 3].TryGetValue(environment, out int spreadRadius2) &&
                    arguments[index + 4].TryGetValue(environment, out ColorInfo color2))
                {
                    value = new BoxShadow(offetX2, offsetY2, blurRadius2, spreadRadius2, color2, inset);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The orientation comes from the function name alone, in any letter case; arguments are
        /// ignored.
        /// </summary>
        bool TryGetTextOrientation(StyleExpressionEnvironment environment, out object value)
        {
            value = null;
            if (functionName.Equals("none", StringComparison.OrdinalIgnoreCase))
            {
                value = Textorientation.None;
                return true;
            }
            else if (functionName.Equals("vertical", StringComparison.OrdinalIgnoreCase))
            {
                value = new Textorientation(Textorientation.OrientationEnum.Vertical);
                return true;
            }
            else if (functionName.Equals("horizontal", StringComparison.OrdinalIgnoreCase))
            {
                value = new Textorientation(Textorientation.OrientationEnum.Horizontal);
                return true;
            }
            return false;
        }

        /// <summary>
        /// The call must be named BackgroundRepeat, in any case, and have exactly two arguments.
        /// Each argument must be one of repeat, round, space or no-repeat, matched
        /// case-sensitively. Example: backgroundrepeat(repeat, no-repeat) gives
        /// BackgroundRepeat(Repeat, NoRepeat).
        /// </summary>
        bool TryGetBackgroundRepeat(StyleExpressionEnvironment environment, out object value)
        {
            value = null;

            if (functionName.Equals(nameof(BackgroundRepeat), StringComparison.OrdinalIgnoreCase))
            {
                if (arguments.Count != 2)
                {
                    return false;
                }

                // Returns null for an argument that is not a string or not a known keyword, so one
                // bad side fails the whole value.
                BackgroundRepeatValue? ParseVertHoriz(StyleExpression expression)
                {
                    if (!expression.TryGetValue(environment, out string text))
                    {
                        return null;
                    }

                    switch (text)
                    {
                        case "repeat":
                            return BackgroundRepeatValue.Repeat;
                        case "round":
                            return BackgroundRepeatValue.Round;
                        case "space":
                            return BackgroundRepeatValue.Space;
                        case "no-repeat":
                            return BackgroundRepeatValue.NoRepeat;
                        default:
                            return null;
                    }
                }

                var bareValue0 = ParseVertHoriz(arguments[0]);
                var bareValue1 = ParseVertHoriz(arguments[1]);

                if (bareValue0.HasValue && bareValue1.HasValue)
                {
                    value = new BackgroundRepeat(bareValue0.Value, bareValue1.Value);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Expects a BackgroundSize call, in any case, with exactly two arguments, which are first
        /// read as strings.
        /// </summary>
        bool TryGetBackgroundSize(StyleExpressionEnvironment environment, out object value)
        {
            value = null;

            if (functionName.Equals(nameof(BackgroundSize), StringComparison.OrdinalIgnoreCase))
            {
                if (arguments.Count != 2)
                {
                    return false;
                }

                // The results are not checked here. An argument that is not a string leaves its
                // text null and is dealt with by the numeric path below.
                arguments[0].TryGetValue(environment, out string widthString);
                arguments[1].TryGetValue(environment, out string heightString);

                // Two identical non-empty strings select a keyword size: contain, cover or auto.
                // Any other identical pair fails rather than falling through to numbers.
                if (!string.IsNullOrEmpty(widthString) && widthString == heightString)
                {
                    if ("contain".EqualsOrdinal(widthString))
                    {
                        value = new BackgroundSize(BackgroundSizeType.Contain);
                        return true;
                    }

                    if ("cover".EqualsOrdinal(widthString))
                    {
                        value = new BackgroundSize(BackgroundSizeType.Cover);
                        return true;
                    }

                    if ("auto".EqualsOrdinal(widthString))
                    {
                        value = new BackgroundSize(BackgroundSizeType.Auto);
                        return true;
                    }

                    return false;
                }

                // A side given as auto stays null; any other side must evaluate as float. Example:
                // (auto, 50) gives WidthAndHeightSpecified with width null and height 50, while
                // (10, 20) gives width 10 and height 20.
                float? width = null;
                if (!"auto".EqualsOrdinal(widthString))
                {
                    if (!arguments[0].TryGetValue(environment, out float widthFloat))
                    {
                        return false;
                    }

                    width = widthFloat;
                }

                float? height = null;
                if (!"auto".EqualsOrdinal(heightString))
                {
                    if (!arguments[1].TryGetValue(environment, out float heightFloat))
                    {
                        return false;
                    }

                    height = heightFloat;
                }

                value = new BackgroundSize(BackgroundSizeType.WidthAndHeightSpecified, width, height);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Requires a LineHeight call, in any case, with exactly one argument: the string normal,
        /// in any case, or a value readable as float.
        /// </summary>
        bool TryGetLineHeight(StyleExpressionEnvironment environment, out object value)
        {
            value = null;
            if (functionName.Equals(nameof(LineHeight), StringComparison.OrdinalIgnoreCase))
            {
                if (arguments.Count != 1)
                {
                    return false;
                }

                if (arguments[0].TryGetValue(environment, out string arg0) &&
                    "normal".Equals(arg0, StringComparison.OrdinalIgnoreCase))
                {
                    value = new LineHeight(LineHeightType.Normal);
                    return true;
                }

                // An argument that is not normal still gets a numeric attempt, which succeeds only
                // if it also evaluates as float.
                if (arguments[0].TryGetValue(environment, out float arg1))
                {
                    value = new LineHeight(LineHeightType.Number, arg1);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Needs a BorderRadius call with at least one int argument. The second argument is
        /// optional and defaults to the first; any arguments after that are ignored. Example:
        /// borderradius(4) gives BorderRadius(4, 4), and borderradius(4, 8) gives BorderRadius(4,
        /// 8).
        /// </summary>
        bool TryGetBorderRadius(StyleExpressionEnvironment environment, out object value)
        {
            value = null;
            if (arguments.Count > 0 && nameof(BorderRadius).Equals(functionName, StringComparison.OrdinalIgnoreCase))
            {
                if (!Arguments[0].TryGetValue(environment, out int arg0))
                {
                    return false;
                }

                int arg1 = arg0;
                if (Arguments.Count > 1 && !Arguments[1].TryGetValue(environment, out arg1))
                {
                    return false;
                }
                value = new BorderRadius(arg0, arg1);
                return true;
            }

            return false;
        }
    }
}
