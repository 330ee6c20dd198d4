/*
 * Empty placeholder class with only a public parameterless constructor.
 */
namespace LegacySystem.IO {
    public class File {
        public File() {}
	}
}
