/* Stand-in for coredll.dll, the Windows CE system library: sndPlaySound accepts the sound
 * (a file name or a WAV image in memory, as the flags say) and plays nothing, since the
 * game runs without a sound device here. Built as libcoredll.so beside WelvaLio.exe. */
int sndPlaySound(const void *sound, unsigned int flags)
{
	(void)flags;
	return sound != 0;
}
