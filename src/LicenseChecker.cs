/*
 * Decides whether a feature is licensed by evaluating license expressions against an
 * installed-license string and a table of subscription versions. Expressions are terms joined by
 * '&', '|' and parentheses. CreateBinTree parses an expression into a binary tree of operator and
 * leaf nodes. MakeFullName then prefixes leaves that start with '-' with the model number taken
 * from an earlier leaf. DoEvaluate walks the tree, testing each leaf through IsInstalled
 * (substring or wildcard regex) or IsSubscriptionValid ("name:version" against the table, which
 * ParseSubscription builds from multi-line license text). The remaining helpers rewrite
 * expressions rather than evaluate them: Substitute sets matching leaves to "True" or "False",
 * Simplify folds those constants away, and GetExpression renders the tree back to text, which
 * Combine, ConvertToEmbc and RemoveNotInstalledLicenseNodes build on.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using System;

namespace Agilent.SS.Framework
{
    /// <summary>
    /// LicenseChecker class is to check if the feature is licensed.
    /// It holds the installed licenses and the installed subscriptions as
    /// properties, and offers static helpers to parse, evaluate, simplify
    /// and rewrite license expressions.
    /// </summary>
    public class LicenseChecker
    {
        #region Properities
        /// <summary>
        /// Get/Set Installed External Licenses. Effective List Of XX Instrument HW + Firmware 
        /// and License(s)).
        /// </summary>
        public string InstalledExternalLicenses { get; set; }

        /// <summary>
        /// Installed Subscription List
        /// </summary>
        public IDictionary<string, int> SubscriptionDictionary { get; private set; }
        #endregion

        #region Methods

        /// <summary>
        /// Keeps both arguments as given; the dictionary reference itself is stored, so later
        /// changes the caller makes to it are seen by Check.
        /// </summary>
        public LicenseChecker(string installedExternalLicenses,
            IDictionary<string, int> installedSubscriptionDictionary)
        {
            InstalledExternalLicenses = installedExternalLicenses;
            SubscriptionDictionary = installedSubscriptionDictionary;
        }
        
        /// <summary>
        /// Builds the subscription table from raw license text through ParseSubscription; text that
        /// yields no usable lines gives an empty table rather than null.
        /// </summary>
        public LicenseChecker(string installedExternalLicenses,
            string mxgSystemLicenseList)
        {
            InstalledExternalLicenses = installedExternalLicenses;
            SubscriptionDictionary = ParseSubscription(mxgSystemLicenseList);
        }

        /// <summary>
        /// To check the license is enabled or not by custom's expression
        /// </summary>
        /// <param name="enableOnlyLicenseExpression">One expression string, it permits the logical operator AND (&), OR (|)
        /// and Parentheses (())</param>
        /// <param name="subscriptionBasedLicenseExpression">One expression string, it permits the logical operator AND (&), OR (|)
        /// and Parentheses (()); a term "name:version" requires a subscription of at least that version</param>
        /// <returns></returns>
        public virtual bool Check(string enableOnlyLicenseExpression, string subscriptionBasedLicenseExpression)
        {
            // Delegates to the static IsValid with this instance's state; the feature counts as
            // licensed when either expression is satisfied.
            return IsValid(InstalledExternalLicenses, SubscriptionDictionary,
                enableOnlyLicenseExpression, subscriptionBasedLicenseExpression);
        }

        /// <summary>
        /// Parse subscription text and return a dictionary.
        /// </summary>
        /// <param name="systemLicenseList">contents of system license text</param>
        /// <returns></returns>
        public static IDictionary<string, int> ParseSubscription(string systemLicenseList)
        {
            // A new dictionary is returned even for null or empty text, so callers always get a
            // table they can query.
            Dictionary<string, int> subscriptionDictionary = new Dictionary<string, int>();
            if (string.IsNullOrEmpty(systemLicenseList))
                return subscriptionDictionary;

            // Lines are split on '\n' only; the trim below also removes the '\r' left by CRLF
            // text, and blank lines are skipped.
            string[] lines = systemLicenseList.Split('\n');
            foreach (string line in lines)
            {
                string mline = line.Trim(' ', '\n', '\r');
                if (mline.Length == 0)
                    continue;
                // positions holds the indexes of the first four token-separating spaces; within a
                // run of spaces only the last one is recorded, so "a   b" yields a single
                // separator.
                int[] positions = { -1, -1, -1, -1 };   //Name: D12345678   Bin: 2 Ver: 1.1
                int index = 0;
                int i = 0;
                while (i < mline.Length)
                {
                    if (mline[i] == ' ')
                    {
                        // Moving on while the next character is also a space is what makes the
                        // final space of a run the recorded one.
                        if (i + 1 < mline.Length && mline[i + 1] == ' ')
                        {
                            i++;
                            continue;
                        }
                        positions[index] = i;
                        index++;
                    }
                    // Scanning stops as soon as four separators are found; the rest of the line is
                    // never looked at.
                    if (index >= positions.Length)
                    {
                        break;
                    }
                    i++;
                }
                // Fewer than four separators means fewer than five tokens, and such a line is
                // ignored.
                if (index < 4)
                    continue;
                // The name is the second token and the version text is the fourth: for "T0 N1 T2
                // V3 T4" the name is "N1" and the version text "V3".
                string licenseName = mline.Substring(positions[0] + 1, positions[1] - positions[0] - 1).Trim();
                string ver = mline.Substring(positions[2] + 1, positions[3] - positions[2] - 1).Trim();
                string[] strs = ver.Split('.');
                // The version becomes an integer by joining its first two dot-separated parts:
                // "1.1" gives 11, "2" gives 2, "1.2.3" gives 12, and "1.10" gives 110, which ranks
                // above "1.9" at 19.
                string sNumber = strs.Length == 1 ? strs[0] : strs[0] + strs[1];
                // Version text that int.Parse rejects throws here, and the empty catch skips only
                // this line.
                try
                {
                    int number = int.Parse(sNumber);
                    int temp;
                    // When a name appears on several lines, the highest version number is kept.
                    if (subscriptionDictionary.TryGetValue(licenseName, out temp))
                    {
                        if (number > temp)
                            subscriptionDictionary[licenseName] = number;
                    }
                    else
                    {
                        subscriptionDictionary[licenseName] = number;
                    }
                }
                catch { }
            }
            return subscriptionDictionary;
        }

        /// <summary>
        /// Determines whether the text is valid.
        /// </summary>
        /// <param name="installedExternalLicenses">The installed licenses.</param>
        /// <param name="installedSubscriptionDictionary">The installed subscriptions.</param>
        /// <param name="enableOnlyLicenseExpression">The enable only license expression.</param>
        /// <param name="subscriptionBasedLicenseExpression">The subscription based license expression.</param>
        /// <returns>
        /// 	<c>true</c> if the text is valid; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsValid(string installedExternalLicenses, IDictionary<string, int> installedSubscriptionDictionary,
            string enableOnlyLicenseExpression, string subscriptionBasedLicenseExpression)
        {
            bool result1 = false;
            // A null or empty enable-only expression contributes false, so the result then rests
            // on the subscription expression alone.
            if (String.IsNullOrEmpty(enableOnlyLicenseExpression))
            {
                result1 = false;
            }
            else
            {
                // Version terms are not allowed here: a ':' anywhere after the first character
                // throws, while a ':' at index 0 passes this check.
                if (enableOnlyLicenseExpression.IndexOf(":") > 0)
                    throw new ArgumentOutOfRangeException("enableOnlyLicenseExpression");
                Node nodeRoot = CreateBinTree(enableOnlyLicenseExpression, 0,
                                enableOnlyLicenseExpression.Length - 1);
                // Full names must be filled in before evaluation; otherwise a leaf such as "-X"
                // would be searched for as it stands.
                MakeFullName(nodeRoot, null);
                result1 = DoEvaluate(installedExternalLicenses, nodeRoot);
            }

            bool result2 = false;
            // Unlike the first expression, an empty subscription expression counts as satisfied.
            // Passing "" therefore makes IsValid return true whatever the enable-only expression
            // says; only null contributes false.
            if (subscriptionBasedLicenseExpression == null)
            {
                result2 = false;
            }
            else if (subscriptionBasedLicenseExpression.Length == 0)
            {
                result2 = true;
            }
            else
            {
                Node nodeRoot2 = CreateBinTree(subscriptionBasedLicenseExpression, 0,
                                subscriptionBasedLicenseExpression.Length - 1);
                MakeFullName(nodeRoot2, null);
                // Leaves holding "name:version" are checked against the subscription table, and
                // other leaves against the installed licenses.
                result2 = DoEvaluate(installedExternalLicenses, installedSubscriptionDictionary, nodeRoot2);
            }
            return result1 || result2;
        }

        /// <summary>
        /// To check the license is enabled or not by the expression tree
        /// </summary>
        /// <param name="installedExternalLicenses">The installed licenses.</param>
        /// <param name="root">Node information</param>
        /// <returns>True or False</returns>
        internal static bool DoEvaluate(string installedExternalLicenses, Node root)
        {
            // Any node other than '&' or '|' is a leaf. Both children of an operator are evaluated
            // with no short-circuit, so a leaf that throws does so even when the other side
            // already decides the result. A null node, including a missing child, evaluates to
            // false.
            if (root != null)
            {
                if (root.Data != "|" && root.Data != "&")
                    return IsInstalled(installedExternalLicenses, root.Data);
                bool leftResult = DoEvaluate(installedExternalLicenses, root.Left);
                bool rightResult = DoEvaluate(installedExternalLicenses, root.Right);
                if (root.Data == "|")
                    return leftResult || rightResult;
                else if (root.Data == "&")
                    return leftResult && rightResult;
            }
            return false;
        }

        internal static bool DoEvaluate(string installedExternalLicenses, IDictionary<string, int> subscriptionDictionary,
            Node root)
        {
            // Same walk as the other overload, except that each leaf goes through
            // IsSubscriptionValid, so version terms are checked against the table.
            if (root != null)
            {
                if (root.Data != "|" && root.Data != "&")
                    return IsSubscriptionValid(installedExternalLicenses, subscriptionDictionary, root.Data);
                bool leftResult = DoEvaluate(installedExternalLicenses, subscriptionDictionary, root.Left);
                bool rightResult = DoEvaluate(installedExternalLicenses, subscriptionDictionary, root.Right);
                if (root.Data == "|")
                    return leftResult || rightResult;
                else if (root.Data == "&")
                    return leftResult && rightResult;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the license is installed.
        /// </summary>
        /// <param name="installedExternalLicenses">List of HW + Firmware and License(s) for XX Instrument</param>
        /// <param name="text">The licenses.</param>
        /// <returns>
        /// 	<c>true</c> if installed, else <c>false</c>.
        /// </returns>
        public static bool IsInstalled(string installedExternalLicenses, string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            // The plain substring test runs first, so an empty text always counts as installed,
            // and wildcard characters matter only when the literal search fails.
            if (installedExternalLicenses.IndexOf(text) >= 0) return true;
            string reg = text;
            // Wildcards become regex classes: '?' any word character, '@' any non-digit, '#' any
            // digit, and "-~" a dash followed by a digit or 'A'. For example, "AB-1#" becomes
            // "AB-1\d", which matches "AB-12" inside the list.
            if (text.IndexOf('?') >= 0)
            {
                reg = reg.Replace("?", @"\w");// \w 匹配字母数字下划线和汉字等
            }
            if (text.IndexOf('@') >= 0)
            {
                reg = reg.Replace("@", @"\D"); // 匹配任意非数字的字符.[^0-9]
            }
            if (text.IndexOf('#') >= 0)
            {
                reg = reg.Replace("#", @"\d"); // 匹配任意的数字,[0-9].
            }
            if (text.IndexOf("-~") >= 0)
            {
                reg = reg.Replace("-~", @"-(\d|A)"); // 匹配任意的数字 [0-9] 或 A.
            }
            // The pattern is unanchored and any other regex characters in text keep their regex
            // meaning, so a match anywhere in the list counts.
            return Regex.IsMatch(installedExternalLicenses, reg);
        }

        public static bool IsSubscriptionValid(string installedExternalLicenses, IDictionary<string, int> subscriptionDictionary,
            string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");
            // An empty term is satisfied.
            if (text.Length == 0)
                return true;
            // The first ':' splits "name:version". A colon at either end throws, and a non-numeric
            // version after it makes int.Parse throw.
            int index = text.IndexOf(":");
            if (index == 0 || index == text.Length - 1)
                throw new ArgumentOutOfRangeException("text");
            if (index > 0)
            {
                string name = text.Substring(0, index);
                // need is compared with the joined number that ParseSubscription stores, so "X:11"
                // is met by an entry read as "1.1" (stored as 11) or by any larger stored number.
                int need = int.Parse(text.Substring(index + 1));
                int installed = -1;
                // A name missing from the table fails the term.
                if (subscriptionDictionary.TryGetValue(name, out installed))
                {
                    if (installed >= need)
                        return true;
                }
            }
            else
            {
                // Without a colon, the term is an ordinary license looked up in the installed
                // list.
                return IsInstalled(installedExternalLicenses, text);
            }
            return false;
        }

        /// <summary>
        /// Find the Operator position by the given expression string.
        /// </summary>
        /// <param name="str">The string.</param>
        /// <param name="begin">The position of the first char in the given expression string.</param>
        /// <param name="end">The position of the last char of the given expression string.</param>
        /// <returns>The position of Operator.</returns>
        public static int IndexOfOperator(string str, int begin, int end)
        {
            // Returns the last top-level '|' if there is one, otherwise the last top-level '&', or
            // -1 when neither appears outside parentheses. Splitting at '|' first gives '&' the
            // tighter binding, and taking the last operator makes chains left-associative:
            // "A&B|C&D" gives 3, and "A|B|C" gives 3, leaving "A|B" as the left part.
            int kuohao = 0;
            int opIndex = -1;
            bool hasOr = false;
            kuohao = 0;
            for (int i = begin; i <= end; i++)
            {
                if (str[i] == '(')
                    kuohao++;
                else if (str[i] == ')')
                    kuohao--;
                else if (str[i] == '|' && kuohao == 0)
                {
                    opIndex = i;
                    hasOr = true;
                }
                else if (str[i] == '&' && kuohao == 0 && !hasOr)
                {
                    opIndex = i;
                }
            }
            return opIndex;
        }

        /// <summary>
        /// Create the Binary Tree for evaluating and handling
        /// </summary>
        /// <param name="expression">One expression string, it permits the logical operator AND (&), OR (|) and Parentheses (()).</param>
        /// <param name="begin">The position of the first char in the given expression string.</param>
        /// <param name="end">The position of the last char of the given expression string.</param>
        /// <returns>The Node of Binary Tree.</returns>
        public static Node CreateBinTree(string expression, int begin, int end)
        {
            Node node = new Node();
            int kuohao = 0;
            // Strips outer parentheses only when the first '(' is closed by the last ')'. For
            // "(A|B)" the count never returns to zero before the end, so one layer is removed; for
            // "(A)|(B)" it reaches zero at index 2 and the text is kept.
            while (expression[begin] == '(' && expression[end] == ')')
            {
                bool isAllHold = false;
                for (int i = begin; i <= end - 1; i++)
                {//判断父树是否嵌套括号,与expression[begin + 1]括号配对的是不是
                 //expression[end-1]...如果是，则说明有嵌套，例如：(A|(B&C))
                    if (expression[i] == '(')
                        kuohao++;
                    else if (expression[i] == ')')
                    {
                        kuohao--;
                        if (kuohao == 0)
                        {
                            isAllHold = true;
                            break;
                        }
                    }
                }
                if (isAllHold)
                {
                    //如果嵌套，则退出while循环
                    break;
                }
                else
                {//否则，去掉父树最外面的一个括号，准备创建子树。
                    begin++;
                    end--;
                }
            }
            // With no top-level operator the range is a single leaf; otherwise the operator found
            // splits it into left and right ranges, which are built recursively.
            int opIndex = IndexOfOperator(expression, begin, end);
            if (opIndex == -1)
            {//没有找到运算符，因此，整个字符串就构成了一个叶子节点。
                while (expression[begin] == '(' && expression[end] == ')')
                {
                    begin++;
                    end--;
                }
                // Leaf text keeps any spaces, so "A | B" yields the leaves "A " and " B", and
                // those spaces become part of the text that is matched.
                node.Data = expression.Substring(begin, end - begin + 1);
                node.Left = null;
                node.Right = null;
            }
            else
            {//否则，创建子树。
                // An operator node always gets two children, and Simplify dereferences both
                // without a null check.
                node.Data = expression[opIndex].ToString();
                node.Left = CreateBinTree(expression, begin, opIndex - 1);
                node.Right = CreateBinTree(expression, opIndex + 1, end);
            }
            return node;
        }

        /// <summary>
        /// These licenses have to follow with the name, because the client only places the license identifier 
        /// with the ## or ##-## format. That's incomplete.
        /// </summary>
        static char[] charArray = "?@#~".ToCharArray();
        /// <summary>
        /// Completes leaves written as a bare suffix by walking the tree in order and carrying a
        /// model number. A leaf not starting with '-' sets the model number to its text before the
        /// first '-', and a later leaf starting with '-' gets it prefixed, so "AB-1&amp;-2|-3"
        /// gives "AB-1", "AB-2" and "AB-3". The return value is the model number after the left
        /// subtree and the node itself; the right subtree's result is dropped, so in
        /// "(A-1|B-2)&amp;-3" the last leaf becomes "A-3".
        /// </summary>
        public static string MakeFullName(Node node, string modelNumber)
        {
            if (node != null)
            {
                modelNumber = MakeFullName(node.Left, modelNumber) ?? modelNumber;
                if (node.Data != null && node.Data != "|" && node.Data != "&")//叶子节点
                {
                    if (node.Data.StartsWith(@"-"))
                    {
                        if (modelNumber != null)
                        {
                            node.Data = modelNumber + node.Data;
                        }
                    }
                    else
                    {//叶子不以'-'开头。
                        string[] strings = node.Data.Split('-');
                        modelNumber = strings[0];
                    }
                }
                MakeFullName(node.Right, modelNumber);
            }
            return modelNumber;
        }

        /// <summary>
        /// Gets the expression of tree's node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>The expression</returns>
        public static string GetExpression(Node node)
        {
            string expression = string.Empty;
            // A null node renders as an empty string.
            if (node == null)
                return expression;
            string leftExpression = GetExpression(node.Left);
            bool leftWithParentheses = false;
            if (node.Left != null)
            {
                // A child is wrapped in parentheses only when an '&' node has a '|' child, the one
                // case where the flat text would bind differently: '&'(A, '|'(B,C)) renders as
                // "A&(B|C)".
                leftWithParentheses = node.Data == "&" && node.Left.Data == "|";
            }
            if (leftWithParentheses)
            {
                expression += "(" + leftExpression + ")";
            }
            else
            {
                expression += leftExpression;
            }

            expression += node.Data;

            string rightExpression = GetExpression(node.Right);
            bool rightWithParentheses = false;
            if (node.Right != null)
            {
                rightWithParentheses = node.Data == "&" && node.Right.Data == "|";
            }
            if (rightWithParentheses)
            {
                expression += "(" + rightExpression + ")";
            }
            else
            {
                expression += rightExpression;
            }
            return expression;
        }

        /// <summary>
        /// Writes node texts to the console in root-left-right order, each followed by two spaces.
        /// </summary>
        public static void PreOrder(Node root)
        {
            if (root != null)
            {
                Console.Write(root.Data + "  ");
                PreOrder(root.Left);
                PreOrder(root.Right);
            }
        }

        /// <summary>
        /// Writes node texts to the console in left-root-right order, each followed by two spaces.
        /// </summary>
        public static void InOrder(Node root)
        {
            if (root != null)
            {
                InOrder(root.Left);
                Console.Write(root.Data + "  ");
                InOrder(root.Right);
            }
        }

        /// <summary>
        /// Calls action on each node in left-root-right order, so leaves are visited in the order
        /// they appear in the expression text.
        /// </summary>
        public static void InOrder(Node root, Action<Node> action)
        {
            if (root != null)
            {
                InOrder(root.Left, action);
                action(root);
                InOrder(root.Right, action);
            }
        }

        /// <summary>
        /// Writes node texts to the console in left-right-root order, each followed by two spaces.
        /// </summary>
        public static void PostOrder(Node root)
        {
            if (root != null)
            {
                PostOrder(root.Left);
                PostOrder(root.Right);
                Console.Write(root.Data + "  ");
            }
        }

        /// <summary>
        /// An expression-tree node: Data is "&amp;" or "|" for inner nodes and the term text for
        /// leaves, and Substitute may later replace that text with "True" or "False".
        /// </summary>
        public class Node
        {
            #region Properties

            public Node Left
            {
                get;
                set;
            }

            public Node Right
            {
                get;
                set;
            }

            public string Data
            {
                get;
                set;
            }

            #endregion

            /// <summary>
            /// Turns this node into the given one by copying its text and child references. The
            /// subtrees are shared, not duplicated, and a null source leaves this node unchanged.
            /// Simplify uses this to replace an operator node with one of its children in place.
            /// </summary>
            public void CopyFrom(Node node)
            {
                if (node == null)
                    return;
                this.Data = node.Data;
                this.Left = node.Left;
                this.Right = node.Right;
            }
        }
        /// <summary>
        /// Replaces each leaf whose text matches the pattern with "True" or "False" (bool.ToString)
        /// and leaves operator nodes for Simplify to fold. The pattern is unanchored unless it
        /// anchors itself.
        /// </summary>
        public static void Substitute(Node node, string regexPattern, bool value)
        {
            if (node == null)
                return;
            if (node.Data != "&" && node.Data != "|")
            {
                bool match = Regex.IsMatch(node.Data, regexPattern);
                if (match)
                {
                    node.Data = value.ToString();
                }
            }
            else
            {
                Substitute(node.Left, regexPattern, value);
                Substitute(node.Right, regexPattern, value);
            }
        }

        /// <summary>
        /// Folds the constant leaves produced by Substitute bottom-up, children first, so constants
        /// spread upward: '&amp;'(True, '|'(X, False)) first reduces the '|' to X and then the
        /// '&amp;' to X. Leaves are compared with the exact texts "True" and "False".
        /// </summary>
        public static void Simplify(Node node)
        {
            if (node == null)
                return;
            Simplify(node.Left);
            Simplify(node.Right);
            // The first matching rule wins, so when both children are constants the left one
            // decides: '&'(True, False) copies the right child and yields False.
            if (node.Data == "&")
            {
                if (node.Left.Data == true.ToString())
                {//TRUE && exp == exp
                    node.CopyFrom(node.Right);
                }
                else if (node.Left.Data == false.ToString())
                {//FALSE && exp == FALSE
                    node.CopyFrom(node.Left);
                }
                else if (node.Right.Data == true.ToString())
                {//exp && TRUE == exp
                    node.CopyFrom(node.Left);
                }
                else if (node.Right.Data == false.ToString())
                {//exp && FALSE == FALSE            
                    node.CopyFrom(node.Right);
                }
            }
            else if (node.Data == "|")
            {
                if (node.Left.Data == true.ToString())
                {// TRUE || exp == TRUE
                    node.CopyFrom(node.Left);
                }
                else if (node.Left.Data == false.ToString())
                {//FALSE || exp == exp
                    node.CopyFrom(node.Right);
                }
                else if (node.Right.Data == true.ToString())
                {// exp || TRUE == TRUE
                    node.CopyFrom(node.Right);
                }
                else if (node.Right.Data == false.ToString())
                {// exp || FALSE == exp
                    node.CopyFrom(node.Left);
                }
            }
        }

        /// <summary>
        /// Returns the distinct full-name leaves that match pattern, in the order they appear in
        /// the text; a linear Contains check drops repeats.
        /// </summary>
        public static IEnumerable<string> Find(string licenseExpression, string pattern)
        {
            Node root = CreateBinTree(licenseExpression, 0,
                                licenseExpression.Length - 1);
            MakeFullName(root, null);
            List<string> list = new List<string>();
            Regex regex = new Regex(pattern);

            Agilent.SS.Framework.LicenseChecker.InOrder(root, (current) =>
            {
                if (current.Data != null && current.Data != "&" && current.Data != "|")
                {
                    if (regex.IsMatch(current.Data))
                    {
                        if (!list.Contains(current.Data))
                            list.Add(current.Data);
                    }
                }
            });
            return list;
        }

        /// <summary>
        /// Returns the input unchanged if it already has a leaf of the form N####EMBC, or if it has
        /// no leaves, or more than three, of the form N####B-TRL. Otherwise the result is a new
        /// expression built only from the fixed leading term and the five-character prefixes of
        /// those leaves, and the rest of the input is dropped.
        /// </summary>
        public static string ConvertToEmbc(string s)
        {
            string[] namesString = Find(s, "^N\\d\\d\\d\\dEMBC$").ToArray();
            if (namesString.Length > 0)
                return s;
            namesString = Find(s, "^N\\d\\d\\d\\dB-TRL$").ToArray();
            if (namesString.Length == 0 || namesString.Length > 3)
                return s;

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(@"N7699A-D##");
            // One leaf "N1234B-TRL" produces
            // "N7699A-D##|N1234EMBC-TRL|N1234EMBC|(N1234B-???&N1234EMIC)"; two or three leaves
            // produce the fixed term ORed with their EMBC names joined by '&'.
            if (namesString.Length == 1)
            {
                string part1 = namesString[0].Substring(0, 5);
                sb.AppendFormat(@"|{0}EMBC-TRL|{0}EMBC|({0}B-???&{0}EMIC)", part1);
            }
            else
            {
                sb.Append(@"|");
                for (int i = 0; i < namesString.Length; i++)
                {
                    if (i != 0)
                        sb.Append(@"&");
                    string part1 = namesString[i].Substring(0, 5);
                    sb.AppendFormat(@"{0}EMBC", part1);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Empty or null on one side returns the other side unchanged. Otherwise each side is
        /// reduced by Parse, and the result is the text of fixed-term | (first &amp; second) after
        /// Simplify. If either side reduces to False, the result is just the fixed term; if both
        /// reduce to True, it is "True".
        /// </summary>
        public static string Combine(string text1, string text2)
        {
            if (string.IsNullOrEmpty(text1))
                return text2;
            else if (string.IsNullOrEmpty(text2))
                return text1;
            else
            {
                Node nodeRoot = Parse(text1);
                Node nodeRoot2 = Parse(text2);
                Node leftNode = new Node()
                {
                    Data = @"N7699A-D##"
                };
                Node rightNode = new Node()
                {
                    Data = @"&",
                    Left = nodeRoot,
                    Right = nodeRoot2
                };

                Node nodeRoot3 = new Node()
                {
                    Data = @"|",
                    Left = leftNode,
                    Right = rightNode
                };
                LicenseChecker.Simplify(nodeRoot3);
                string testCasesText = LicenseChecker.GetExpression(nodeRoot3);
                return testCasesText;
            }
        }

        /// <summary>
        /// Leaves of the form N####B-U## become True. Leaves of the form N####B-R plus two
        /// characters, leaves starting with at least three digits, and leaves starting with
        /// N7699A-D plus two characters become False. A leaf already reading "True" or "False"
        /// matches none of the later patterns, so the order of these calls does not change the
        /// outcome.
        /// </summary>
        private static Node Parse(string text)
        {
            Node nodeRoot = LicenseChecker.CreateBinTree(text, 0, text.Length - 1);
            LicenseChecker.MakeFullName(nodeRoot, null);
            LicenseChecker.Substitute(nodeRoot, @"^N\d\d\d\dB-U\d\d$", true);
            LicenseChecker.Substitute(nodeRoot, @"^N\d\d\d\dB-R..$", false);
            LicenseChecker.Substitute(nodeRoot, @"^\d{3,4}", false);
            LicenseChecker.Substitute(nodeRoot, @"^N7699A-D..", false);
            LicenseChecker.Simplify(nodeRoot);
            return nodeRoot;
        }


        /// <summary>
        /// Collects leaf texts in pre-order and keeps duplicates; node must not be null, since its
        /// Data is read before any check.
        /// </summary>
        private static void GetLicenseNodes(Node node, ref List<string> nodes)
        {
            if (node.Data != null && node.Data != "&" && node.Data != "(" && node.Data != ")" && node.Data != "\"" && node.Data != @"|")
                nodes.Add(node.Data);

            if (node.Left != null)
                GetLicenseNodes(node.Left, ref nodes);

            if (node.Right != null)
                GetLicenseNodes(node.Right, ref nodes);
        }

        // Remove any 'unlicensable' nodes in featureExpression that are not in installed licenses...
        public static string RemoveNotInstalledLicenseNodes(string featureText, string installedLicenses)
        {
            // Only the empty string returns early; null reaches featureText.Length and throws.
            if (featureText == string.Empty)
                return string.Empty;
            Node nodeRoot = CreateBinTree(featureText, 0, featureText.Length - 1);
            LicenseChecker.MakeFullName(nodeRoot, null);

            List<string> nodes = new List<string>();
            GetLicenseNodes(nodeRoot, ref nodes);
            string nodeName;
            foreach (var v in nodes)
            {
                nodeName = v;
                // Each leaf is tested alone as a subscription expression, with an empty table and
                // no enable-only part. "name:version" leaves therefore always fail, and other
                // leaves pass only if IsInstalled finds them in installedLicenses.
                if (!LicenseChecker.IsValid(installedLicenses, new Dictionary<string,int>(), string.Empty, nodeName))
                {
                    // A failed wildcard leaf is set False through a pattern that also covers
                    // leaves sharing its prefix and wildcard tail: "N1234B-???" becomes
                    // "N1234B-\?{3}", and "N1234B-X??" becomes "N1234B-X\?{2}". Other failed
                    // leaves use their own text as an unanchored pattern.
                    if (Regex.IsMatch(nodeName, @"^N\d\d\d\dB-\?{3}$"))
                        LicenseChecker.Substitute(nodeRoot, nodeName.Substring(0, 7) + @"\?{3}", false);
                    else if (Regex.IsMatch(nodeName, @"^N\d\d\d\dB-.\?{2}"))
                        LicenseChecker.Substitute(nodeRoot, nodeName.Substring(0, 8) + @"\?{2}", false);
                    else if (Regex.IsMatch(nodeName, @"N7699A-D##"))
                        LicenseChecker.Substitute(nodeRoot, @"N7699A-D##", false);
                    else
                        LicenseChecker.Substitute(nodeRoot, nodeName, false);
                }
            }
            // Folding before rendering lets the Contains test see whether the fixed term survived.
            LicenseChecker.Simplify(nodeRoot);
            // If the fixed term survived, the remaining leaves are checked again, this time
            // against the single license text "N7699A-D24", and those it does not satisfy are set
            // False.
            if (GetExpression(nodeRoot).Contains(@"N7699A-D##"))
            {
                nodes.Clear();
                GetLicenseNodes(nodeRoot, ref nodes);
                foreach (var v in nodes)
                {
                    nodeName = v;
                    if (!LicenseChecker.IsValid(@"N7699A-D24", new Dictionary<string, int>(), string.Empty, nodeName))
                    {
                        if (Regex.IsMatch(nodeName, @"^N\d\d\d\dB-\?{3}$"))
                            LicenseChecker.Substitute(nodeRoot, nodeName.Substring(0, 7) + @"\?{3}", false);
                        else if (Regex.IsMatch(nodeName, @"^N\d\d\d\dB-.\?{2}"))
                            LicenseChecker.Substitute(nodeRoot, nodeName.Substring(0, 8) + @"\?{2}", false);
                        else
                            LicenseChecker.Substitute(nodeRoot, nodeName, false);
                    }
                }
                LicenseChecker.Simplify(nodeRoot);
            }
            else
            {
                //check for and remove any X-EMBC from MXG base-digi license with EMBC w/o -TRL ...
                nodes.Clear();
                GetLicenseNodes(nodeRoot, ref nodes);
                // Each leaf ending in "EMBC" contributes its first five characters as a prefix.
                // Any other leaf starting with that prefix and ending in neither "EMBC" nor
                // "EMBC-TRL" is set False, so with "N1234EMBC" present, "N1234B-X01" is removed.
                List<string> mxgEmbcStrIdList = new List<string>();
                foreach (var v in nodes)
                {
                    nodeName = v;
                    if (nodeName.EndsWith(@"EMBC"))
                    {
                        mxgEmbcStrIdList.Add(nodeName.Substring(0, 5));
                    }
                }
                foreach (var strId in mxgEmbcStrIdList)
                {
                    foreach (var v in nodes)
                    {
                        nodeName = v;
                        if (!Regex.IsMatch(nodeName, @"EMBC$") && !Regex.IsMatch(nodeName, @"EMBC-TRL$"))
                        {
                            if (Regex.IsMatch(nodeName, "^" + strId))
                            {
                                if (Regex.IsMatch(nodeName, @"^N\d\d\d\dB-\?{3}$"))
                                    LicenseChecker.Substitute(nodeRoot, nodeName.Substring(0, 7) + @"\?{3}", false);
                                else if (Regex.IsMatch(nodeName, @"^N\d\d\d\dB-.\?{2}"))
                                    LicenseChecker.Substitute(nodeRoot, nodeName.Substring(0, 8) + @"\?{2}", false);
                                else
                                    LicenseChecker.Substitute(nodeRoot, nodeName, false);
                            }
                        }
                    }
                }
                LicenseChecker.Simplify(nodeRoot);
            }
            string rstFeatureText = GetExpression(nodeRoot);
            // A tree folded to False becomes the fixed term, and one folded to True becomes the
            // empty string; both comparisons ignore case.
            if (rstFeatureText.Equals(bool.FalseString, StringComparison.OrdinalIgnoreCase))
                rstFeatureText = @"N7699A-D##";
            if (rstFeatureText.Equals(bool.TrueString, StringComparison.OrdinalIgnoreCase))
                rstFeatureText = @"";
            return rstFeatureText;
        }
        #endregion
    }
}
