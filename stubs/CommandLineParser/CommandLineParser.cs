// Stand-in for the command line parser library that brateTo uses (namespaces CommandLineParser
// and CommandLineParser.Arguments), which no package registry here serves. It holds only the
// members that Program.cs calls, and parses for real.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using CommandLineParser.Arguments;

namespace CommandLineParser.Arguments
{
    /// <summary>
    /// An argument declared on a field. Parsed tells whether the command line gave it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public abstract class Argument : Attribute
    {
        protected Argument(char shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }

        public char ShortName { get; private set; }
        public string LongName { get; private set; }
        public string Description { get; set; }
        public bool Parsed { get; internal set; }

        /// <summary>
        /// Switches take no value; every other argument takes the next word.
        /// </summary>
        internal virtual bool TakesValue { get { return true; } }

        internal abstract object Convert(string word);
    }

    public class SwitchArgument : Argument
    {
        /// <summary>
        /// defaultValue is dropped here, and a switch given on the command line sets its field to
        /// true; the library keeps defaultValue as the argument's default.
        /// </summary>
        public SwitchArgument(char shortName, string longName, bool defaultValue) : base(shortName, longName) { }

        internal override bool TakesValue { get { return false; } }

        internal override object Convert(string word)
        {
            return true;
        }
    }

    public class FileArgument : Argument
    {
        public FileArgument(char shortName, string longName) : base(shortName, longName) { }

        public bool FileMustExist { get; set; }

        internal override object Convert(string word)
        {
            FileInfo file = new FileInfo(word);
            if (FileMustExist && !file.Exists)
                throw new ArgumentException("File " + word + " does not exist");
            return file;
        }
    }

    public class DirectoryArgument : Argument
    {
        public DirectoryArgument(char shortName, string longName) : base(shortName, longName) { }

        public bool DirectoryMustExist { get; set; }
        public bool SetAsCurrent { get; set; }

        internal override object Convert(string word)
        {
            DirectoryInfo folder = new DirectoryInfo(word);
            if (DirectoryMustExist && !folder.Exists)
                throw new ArgumentException("Directory " + word + " does not exist");
            if (SetAsCurrent)
                Directory.SetCurrentDirectory(folder.FullName);
            return folder;
        }
    }

    public class ValueArgument : Argument
    {
        private readonly Type valueType;

        public ValueArgument(Type valueType, char shortName, string longName) : base(shortName, longName)
        {
            this.valueType = valueType;
        }

        internal override object Convert(string word)
        {
            return System.Convert.ChangeType(word, valueType, CultureInfo.InvariantCulture);
        }
    }

    public class BoundedValueArgument : ValueArgument
    {
        public BoundedValueArgument(Type valueType, char shortName, string longName) : base(valueType, shortName, longName) { }

        public object MinValue { get; set; }
        public object MaxValue { get; set; }

        internal override object Convert(string word)
        {
            IComparable value = (IComparable)base.Convert(word);
            if ((MinValue != null && value.CompareTo(base.Convert(MinValue.ToString())) < 0)
                || (MaxValue != null && value.CompareTo(base.Convert(MaxValue.ToString())) > 0))
                throw new ArgumentException("Value " + word + " is out of bounds");
            return value;
        }
    }
}

namespace CommandLineParser
{
    public class CommandLineParser
    {
        private readonly Dictionary<string, Argument> arguments = new Dictionary<string, Argument>();
        private readonly Dictionary<Argument, KeyValuePair<object, FieldInfo>> targets = new Dictionary<Argument, KeyValuePair<object, FieldInfo>>();

        /// <summary>
        /// Setting this changes nothing here, since each word must match a registered "-x" or
        /// "--name" exactly; with it set, the library reads a group such as "-ab" as "-a -b".
        /// </summary>
        public bool AllowShortSwitchGrouping { get; set; }

        /// <summary>
        /// Registers every public field of target that carries an argument attribute, under
        /// "-x" and "--name".
        /// </summary>
        public void ExtractArgumentAttributes(object target)
        {
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                foreach (Argument argument in field.GetCustomAttributes(typeof(Argument), false))
                {
                    arguments["-" + argument.ShortName] = argument;
                    arguments["--" + argument.LongName] = argument;
                    targets[argument] = new KeyValuePair<object, FieldInfo>(target, field);
                }
            }
        }

        public void ParseCommandLine(string[] args)
        {
            for (int i = 0; i < args.Length; i++)
            {
                Argument argument;
                if (!arguments.TryGetValue(args[i], out argument))
                    throw new ArgumentException("Unknown argument " + args[i]);
                string word = args[i];
                if (argument.TakesValue)
                {
                    if (++i == args.Length)
                        throw new ArgumentException("Argument " + word + " needs a value");
                    word = args[i];
                }
                KeyValuePair<object, FieldInfo> target = targets[argument];
                target.Value.SetValue(target.Key, argument.Convert(word));
                argument.Parsed = true;
            }
        }

        public Argument LookupArgument(string longName)
        {
            return arguments["--" + longName];
        }
    }
}
