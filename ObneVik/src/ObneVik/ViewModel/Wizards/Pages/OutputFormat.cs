/*
 * Lists three image output formats: MDX, MDS and ISO.
 */
namespace ObneVik.ViewModel.Wizards.Pages {
	enum OutputFormat {
		MDX, MDS, ISO
	}
}
