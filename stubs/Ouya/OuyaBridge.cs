// Stand-in for OuyaBridge, the game's glue to the OUYA store: no store is here, so a receipt request finds no purchase and nothing is marked purchased.
public static class OuyaBridge {
	public static void RequestReceiptIfRequired() {
	}
}
