using Microsoft.Maui.Graphics;

namespace SymeRia.Models
{
    // One line of the schedule legend.
    public class InstructionModel
    {
        public string Name { get; set; }
        public Color Color { get; set; }
    }
}
