/*
 * Declares one method through which implementers receive a list of FTouch values.
 */
using System.Collections.Generic;

public interface FMultiTouchableInterface {
	void HandleMultiTouch(List<FTouch> touches);
}
