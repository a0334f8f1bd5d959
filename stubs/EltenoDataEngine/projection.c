/*
 * A stand-in for the native data engine's coordinate projections (ProjectionCreate, ProjectionFree,
 * ProjectionProject), which 023's CxxProjection calls for the map chart's Projection
 * (043_EltenoDxpApplication/src/Visuals/Maps/Projection.cs): a projection is made from a proj4
 * definition, and points are transformed in place from one projection to another. It holds the
 * kinds of the projection list (the module resource elteno.projectionlist): geographic coordinates
 * (+proj=longlat, in degrees) and the Mercator projection on a sphere (+proj=merc with +a = +b or
 * +R, as Web Mercator; +lon_0, +x_0, +y_0 and +k or +lat_ts as given, in metres). Datums are not
 * shifted: a definition that asks for a shift with +towgs84 is not held. A definition it does not
 * hold gives a null projection, which a transform refuses (false), as it does a null projection.
 */
#include <stdlib.h>
#include <string.h>
#include <math.h>
#include "engine.h"

#define DEG_TO_RAD (M_PI / 180.0)
#define RAD_TO_DEG (180.0 / M_PI)
/* Latitudes this close to a pole have no Mercator y (as proj's tolerance). */
#define POLE_TOLERANCE 1e-10

enum { PROJ_LONGLAT, PROJ_MERC };

typedef struct Projection {
	int kind;
	double a;       /* sphere radius (merc) */
	double k0;      /* scale factor at the equator (merc) */
	double lon0;    /* central meridian, radians */
	double x0, y0;  /* false easting and northing */
	int over;       /* +over: longitudes are not wrapped into -180..180 around lon_0 */
} Projection;

/* The value of +key=value in the definition, or NULL; *present tells whether +key is there at all. */
static const char *param(const char *def, const char *key, int *present)
{
	size_t n = strlen(key);
	for (const char *p = def; (p = strchr(p, '+')) != NULL; p++)
	{
		if (strncmp(p + 1, key, n) != 0)
			continue;
		char after = p[1 + n];
		if (after == '=')
		{
			if (present) *present = 1;
			return p + 2 + n;
		}
		if (after == '\0' || after == ' ' || after == '\t')
		{
			if (present) *present = 1;
			return NULL;
		}
	}
	if (present) *present = 0;
	return NULL;
}

/* The value of +key=value as a number, or fallback when it is missing. */
static double number(const char *def, const char *key, double fallback)
{
	const char *v = param(def, key, NULL);
	return v ? strtod(v, NULL) : fallback;
}

/* Whether +key=value starts with text (the value's end is a blank or the end). */
static int value_is(const char *def, const char *key, const char *text)
{
	const char *v = param(def, key, NULL);
	size_t n = strlen(text);
	return v && strncmp(v, text, n) == 0 && (v[n] == '\0' || v[n] == ' ' || v[n] == '\t');
}

/* Whether +towgs84 asks for a datum shift (any of its values not zero). */
static int shifts_datum(const char *def)
{
	const char *v = param(def, "towgs84", NULL);
	if (!v)
		return 0;
	while (*v && *v != ' ' && *v != '\t')
	{
		char *end;
		if (strtod(v, &end) != 0.0)
			return 1;
		if (end == v)
			break;
		v = *end == ',' ? end + 1 : end;
	}
	return 0;
}

EXPORT void* ProjectionCreate(const char16* definition)
{
	if (!definition)
		return NULL;
	size_t n = 0;
	while (definition[n]) n++;
	/* Definitions are ASCII; anything else is no parameter the stand-in reads. */
	char *def = malloc(n + 1);
	for (size_t i = 0; i < n; i++)
		def[i] = definition[i] < 128 ? (char)definition[i] : '?';
	def[n] = '\0';

	Projection *p = NULL;
	if (!shifts_datum(def))
	{
		if (value_is(def, "proj", "longlat") || value_is(def, "proj", "latlong") ||
			value_is(def, "proj", "lonlat") || value_is(def, "proj", "latlon"))
		{
			p = calloc(1, sizeof(Projection));
			p->kind = PROJ_LONGLAT;
		}
		else if (value_is(def, "proj", "merc"))
		{
			double a = number(def, "R", number(def, "a", 0.0));
			double b = param(def, "R", NULL) ? a : number(def, "b", 0.0);
			int metres = !param(def, "units", NULL) || value_is(def, "units", "m");
			/* On a sphere only: an ellipsoid's Mercator (+ellps, +datum or a != b) is not held. */
			if (a > 0.0 && a == b && metres)
			{
				p = calloc(1, sizeof(Projection));
				p->kind = PROJ_MERC;
				p->a = a;
				p->lon0 = number(def, "lon_0", 0.0) * DEG_TO_RAD;
				p->x0 = number(def, "x_0", 0.0);
				p->y0 = number(def, "y_0", 0.0);
				/* A latitude of true scale sets the scale factor on a sphere, as in proj. */
				p->k0 = param(def, "lat_ts", NULL) ? cos(number(def, "lat_ts", 0.0) * DEG_TO_RAD)
					: number(def, "k_0", number(def, "k", 1.0));
				param(def, "over", &p->over);
			}
		}
	}
	if (!p)
		NOT_HELD("ProjectionCreate for this definition");
	free(def);
	return p;
}

EXPORT void ProjectionFree(void* projection)
{
	free(projection);
}

/* x and y of one projection to longitude and latitude in radians. */
static void to_geographic(const Projection *p, double x, double y, double *lon, double *lat)
{
	if (p->kind == PROJ_LONGLAT)
	{
		*lon = x * DEG_TO_RAD;
		*lat = y * DEG_TO_RAD;
		return;
	}
	double r = p->a * p->k0;
	*lon = (x - p->x0) / r + p->lon0;
	*lat = atan(sinh((y - p->y0) / r));
}

/* Longitude and latitude in radians to x and y of one projection; a point it has none for
 * (a pole or beyond in Mercator) becomes infinite, as proj marks it. */
static void from_geographic(const Projection *p, double lon, double lat, double *x, double *y)
{
	if (p->kind == PROJ_LONGLAT)
	{
		*x = lon * RAD_TO_DEG;
		*y = lat * RAD_TO_DEG;
		return;
	}
	if (fabs(lat) > M_PI / 2 - POLE_TOLERANCE)
	{
		*x = HUGE_VAL;
		*y = HUGE_VAL;
		return;
	}
	double dlon = lon - p->lon0;
	if (!p->over && isfinite(dlon))
	{
		/* Wrapped into -180..180 degrees around the central meridian. */
		dlon = remainder(dlon, 2 * M_PI);
	}
	double r = p->a * p->k0;
	*x = r * dlon + p->x0;
	*y = r * log(tan(M_PI / 4 + lat / 2)) + p->y0;
}

EXPORT uint8_t ProjectionProject(void* fromProjection, void* toProjection, double* x, double* y, double* z, uint64_t count)
{
	(void)z;
	const Projection *from = fromProjection, *to = toProjection;
	if (!from || !to)
		return 0;
	for (uint64_t i = 0; i < count; i++)
	{
		double lon, lat;
		to_geographic(from, x[i], y[i], &lon, &lat);
		from_geographic(to, lon, lat, &x[i], &y[i]);
	}
	return 1;
}
