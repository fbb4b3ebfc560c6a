/*
 * Selects whether repeated segments give only the first value, joined values, or space-separated
 * values.
 */
using System.Xml.Serialization;

namespace Seagull.Data.SAPIDocFileClient {
	public enum SegmentConcatenation {
		UseFirstSegmentOnly = 0,
		Concatenate = 1,
		ConcatenateWithSpaces =2,
		ConcatenateSegments = Concatenate, ConcatenateSegmentsWithSpaces = ConcatenateWithSpaces
	}
}
