// Stand-in for the host program's task-dialog text: a main instruction and an optional content text.
namespace AudialsComponents.Common
{
    public class MainInstructionAndContent
    {
        public MainInstructionAndContent(string mainInstruction, string content = null)
        {
            MainInstruction = mainInstruction;
            Content = content;
        }

        public string MainInstruction { get; }

        public string Content { get; }
    }
}
