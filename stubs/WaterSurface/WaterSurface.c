/* Stand-in for the native WaterSurface library: the one export the game calls. */
float add(float x, float y)
{
	return x + y;
}
