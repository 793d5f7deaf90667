using System.Linq;
using Xunit;

// The game keeps static singletons, as Unity scripts do: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the start program's scene and types commands into it, as a user would.
static class Play
{
    public static string Boot(string mode, params string[] lines)
    {
        Program.Boot(mode);
        return Program.Run(lines);
    }

    // Ann hosts with the form's defaults (the extra form lines come first), then the commands run.
    public static string Host(string mode, string[] form, params string[] lines) =>
        Boot(mode, form.Concat(new[] { "type nicknameInput Ann", "click Host_Game", "wait 2" }).Concat(lines).ToArray());

    public static string Host(params string[] lines) => Host("Deathmatch", new string[0], lines);

    public static Player Me => Program.Find("me");
    public static Player Get(string nickname) => Program.Find(nickname);

    public static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(target);
}
